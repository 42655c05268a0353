/*
 * Calls the shared library's Graph-backed types directly, without rendering, and checks each
 * against the data the in-memory server is seeded with or the changes a test makes there.
 */
using Microsoft.Graph.Models;
using Microsoft.Extensions.DependencyInjection;
using ZenleRen365.Shared;

namespace ValdaDex.Tests
{
    public class GraphServicesTests(StandIn standIn) : AppTest(standIn)
    {
        [Fact]
        public async Task Action_items_come_from_all_of_the_users_To_Do_lists()
        {
            var items = new ZenleRenActionItems();
            await items.LoadItemsAsync(Graph);

            // Sorted here, so the order the lists are read in does not matter.
            Assert.Equal(new[] { "Book the venue", "Draft the launch mail", "Send the launch budget to finance" }, items.ActionItems.Select(i => i.title).Order());
            // A completed To Do task keeps its Completed flag.
            Assert.True(items.ActionItems.Single(i => i.title == "Book the venue").Completed);
        }

        [Fact]
        public async Task The_user_and_the_domain_come_from_me()
        {
            var user = new ZenleRenUser();
            await user.PopulateAsync(Graph);

            Assert.Equal(("Alex Wilber", "contoso.example"), (user.Profile.DisplayName, user.domain));
        }

        [Fact]
        public async Task Reload_takes_the_events_changes()
        {
            var id = (string)StandIn.Store.Events[0]["id"];
            var meeting = new ZenleRenMeeting(await Graph.Me.Events[id].GetAsync());
            // The subject changes on the server after the meeting was built, so only a reload can
            // pick it up.
            await Graph.Me.Events[id].PatchAsync(new Event { Subject = "Falcon sync, moved" });

            await meeting.ReloadAsync(Graph);

            Assert.Equal("Falcon sync, moved", meeting.Name);
        }

        [Fact]
        public async Task The_summary_mail_holds_the_agenda_notes_decisions_and_action_items()
        {
            var meeting = new ZenleRenMeeting(await Graph.Me.Events[(string)StandIn.Store.Events[1]["id"]].GetAsync()) { Notes = "Budget approved" };
            meeting.MeetingAgenda.Add(new MeetingAgendaItems { Title = "Budget", Minutes = 20, estStartTime = meeting.StartDate });
            // The title holds & and <, which the mail body must carry HTML-escaped, as the
            // expected part below shows.
            meeting.Decisions.Add(new MeetingDecision { Title = "Q&A before the <launch>", Status = "Agreed" });
            meeting.ActionItems.Add(new ZenleRenTask { title = "Book the venue", dueDateTime = DateTime.UtcNow });
            var megan = new Attendee { EmailAddress = new EmailAddress { Name = "Megan Bowen", Address = "megan.bowen@contoso.example" } };

            await MeetingSummary.SendMeetingSummary(meeting, Graph, megan);

            var sent = Assert.Single(StandIn.Store.Messages);
            Assert.Equal("megan.bowen@contoso.example", (string)sent["toRecipients"][0]["emailAddress"]["address"]);
            // Each part stops where the item's time or due date would follow, so only the fixed
            // text is matched.
            foreach (var part in new[] { "Budget approved", "<li>Budget - ", "<li>Q&amp;A before the &lt;launch&gt; [Agreed]</li>", "<li>Book the venue [" })
            {
                Assert.Contains(part, (string)sent["body"]["content"]);
            }
        }
    }
}
