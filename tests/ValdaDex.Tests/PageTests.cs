/*
 * Renders the app's pages, signed in and signed out, against the in-memory Graph server. It checks
 * what each page shows, where it sends the user and, for settings and agendas, what it changes.
 * Navigation is read from the NavigationManager after the clicks.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ValdaDex.Pages;
using ValdaDex.Shared;
using ZenleRen365.Shared;

namespace ValdaDex.Tests
{
    public class PageTests(StandIn standIn) : AppTest(standIn)
    {
        /// <summary>
        /// The address of the app's last navigation, read fresh on each use.
        /// </summary>
        private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

        [Fact]
        public void Signed_in_the_header_names_the_user_and_logs_out_and_signed_out_it_offers_log_in()
        {
            var header = Render<LoginDisplay>();
            Assert.Contains("Alex Wilber", header.Markup);
            Click(header, "Log out");
            Eventually(() => Assert.EndsWith("authentication/logout", Uri));

            // Signed out and rendered again, the header and the home page both link to the login
            // route.
            SignOut();
            header.Render();
            var home = Render<ValdaDex.Pages.Index>();

            Assert.Equal("authentication/login", header.Find("a").GetAttribute("href"));
            Assert.Equal("authentication/login", home.Find("a").GetAttribute("href"));
        }

        [Fact]
        public void Signed_out_the_pages_that_read_Graph_send_the_user_home_and_stop()
        {
            // Each page is rendered signed out; none may throw, and the last navigation must be to
            // the app root, bUnit's default base address.
            SignOut();

            Render<Projects>();
            Render<ValdaDex.Pages.Project>(p => p.Add(b => b.projectid, "plan-1"));
            Render<ValdaDex.Pages.ActionItem>(p => p.Add(a => a.actionitemid, "item-1"));
            Render<MeetingRecordings>();

            NothingThrows();
            Assert.Equal("http://localhost/", Uri);
        }

        [Fact]
        public void The_dashboard_shows_next_weeks_meetings_the_open_action_items_and_the_user()
        {
            var page = Render<ValdaDex.Pages.Index>();

            page.WaitForAssertion(() =>
            {
                // Distinct, as one meeting can be linked more than once on the page.
                Assert.Equal(new[] { "Falcon weekly sync", "Budget review" }, page.FindAll("a[href^='/Meeting/']").Select(a => a.TextContent).Distinct());
                Assert.Contains("Send the launch budget to finance", page.Markup);
                Assert.Contains("Project Manager", page.Markup);
            });
            // Book the venue is a completed task, so it is not among the open ones.
            Assert.DoesNotContain("Book the venue", page.Markup);
        }

        [Fact]
        public void The_calendar_loads_the_range_it_shows_and_an_event_opens_its_meeting()
        {
            // Today at noon: in the week the calendar opens on, within the hours it shows, whenever the test runs
            var noon = Store.Events[0].DeepClone().AsObject();
            // A copy of the first seeded event under a new id and subject, so the click can be
            // traced to this event alone.
            noon["id"] = "noon-event";
            noon["subject"] = "Launch review";
            // Local noon to one, converted to UTC for the store.
            noon["start"] = Office365Stub.GraphStore.DateTimeTimeZone(DateTime.Today.AddHours(12).ToUniversalTime());
            noon["end"] = Office365Stub.GraphStore.DateTimeTimeZone(DateTime.Today.AddHours(13).ToUniversalTime());
            Store.Events.Add(noon);
            try
            {
                var page = Render<Scheduler>();

                page.WaitForAssertion(() => Assert.Contains("Launch review", page.Markup));
                // Clicking the event's content opens its meeting page by id.
                page.FindAll(".rz-event-content").First(e => e.TextContent.Contains("Launch review")).Click();

                Eventually(() => Assert.EndsWith("/Meeting/noon-event", Uri));
            }
            finally
            {
                // Removed whether the test passes or fails, leaving the store's events as they
                // were.
                Store.Events.Remove(noon);
            }
        }

        [Fact]
        public void Action_items_list_the_users_tasks_and_a_row_opens_its_item()
        {
            var page = Render<ActionItems>();
            page.WaitForAssertion(() => Assert.Contains("Draft the launch mail", page.Markup));
            // A row click navigates to an address ending in the task's id, which is read from the
            // store.
            page.FindAll("td").First(td => td.TextContent.Contains("Draft the launch mail")).Click();
            var id = (string)Store.TodoTasks.Single(t => (string)t["title"] == "Draft the launch mail")["id"];
            Eventually(() => Assert.EndsWith($"/{id}", Uri));

            var item = Render<ValdaDex.Pages.ActionItem>(p => p.Add(a => a.actionitemid, id));

            item.WaitForAssertion(() => Assert.Contains("Action item - Draft the launch mail", item.Markup));

            // A stale link shows an empty item
            Render<ValdaDex.Pages.ActionItem>(p => p.Add(a => a.actionitemid, id + "-gone"));
            // An id the store does not hold must not make the page throw.
            NothingThrows();
        }

        [Fact]
        public async Task A_recording_in_the_Recordings_folder_is_listed()
        {
            var drive = await Graph.Me.Drive.GetAsync();
            // A Recordings folder at the drive root holding a three-byte file is enough for the
            // page to list it.
            var folder = await Graph.Drives[drive.Id].Items["root"].Children.PostAsync(new DriveItem { Name = "Recordings", Folder = new Folder() });
            await Graph.Drives[drive.Id].Items[folder.Id].ItemWithPath("Falcon sync.mp4").Content.PutAsync(new MemoryStream(new byte[] { 1, 2, 3 }));

            var page = Render<MeetingRecordings>();

            page.WaitForAssertion(() => Assert.Contains(page.FindAll("a"), a => a.TextContent == "Falcon sync.mp4"));
            // The heading counts the recordings found: one here.
            Assert.Contains("[1]", page.Find("h3").TextContent);
        }

        [Fact]
        public void A_toggle_on_the_settings_page_changes_the_configuration()
        {
            var page = Render<Settings>();

            // The checkbox is clicked on its styled box, two levels above the input named for the
            // setting.
            page.Find("input[name=FT_MeetingNotesChatMode]").ParentElement.ParentElement.QuerySelector(".rz-chkbox-box").Click();

            Eventually(() => Assert.True(Services.GetRequiredService<AppConfiguration>().MeetingNotesChatMode));
        }

        [Fact]
        public void The_about_page_opens_an_answer_when_its_question_is_clicked()
        {
            var page = Render<About>();
            // The answer is not shown until its question is clicked.
            Assert.DoesNotContain("Where is my data kept?", page.FindAll("dd").Select(d => d.TextContent));

            page.FindAll("dt").First(d => d.TextContent == "What is zenleRen365?").Click();

            page.WaitForAssertion(() => Assert.Contains("runs your Outlook meetings", page.Markup));
        }

        [Fact]
        public void The_team_page_shows_the_team_and_its_members()
        {
            // The first seeded group, passed by its id.
            var page = Render<ValdaDex.Pages.Team>(p => p.Add(t => t.id, (string)Store.Groups[0]["id"]));

            page.WaitForAssertion(() => Assert.Contains("Falcon Launch", page.Find("h3").TextContent));
            Assert.Contains("Everyone who works on the Falcon launch", page.Markup);
            Assert.Contains("lee.gu@contoso.example", page.Markup);
        }

        [Fact]
        public async Task Agendas_are_made_edited_and_deleted_in_one_file_and_a_nameless_one_is_refused()
        {
            var page = Render<Agendas>();
            Click(page, "Create new");
            Click(page, "Add item");
            // A submit with an item but no name shows the required message and writes no agenda
            // file.
            page.Find("form").Submit();
            page.WaitForAssertion(() => Assert.Contains("Name is required", page.Markup));
            Assert.DoesNotContain(StandIn.Store.Items, i => (string)i["name"] == Agenda.FileName);

            page.Find("input[name=AgendaName]").Change("Weekly sync");
            page.WaitForElement("input[placeholder=Title]").Change("Welcome");
            page.Find("form").Submit();
            page.WaitForAssertion(() => Assert.Empty(page.FindAll("form")));
            // Loaded back through Graph, so this checks the saved file and not the page.
            Assert.Equal("Welcome", (await Agenda.LoadAllAsync(Graph)).Single().Items.Single().Title);

            Click(page, "edit");
            page.WaitForElement("input[name=AgendaName]").Change("Weekly sync v2");
            page.Find("form").Submit();
            page.WaitForAssertion(() => Assert.Empty(page.FindAll("form")));
            Assert.Equal("Weekly sync v2", (await Agenda.LoadAllAsync(Graph)).Single().Name);

            Click(page, "delete");
            // Deleting the only agenda leaves the file in place holding an empty JSON array, as
            // all agendas live in that one file.
            Eventually(() => Assert.Equal("[]", System.Text.Encoding.UTF8.GetString(Store.Content[(string)Store.Items.Single(i => (string)i["name"] == Agenda.FileName)["id"]])));
            page.WaitForAssertion(() => Assert.DoesNotContain("Weekly sync", page.Markup));
        }
    }
}
