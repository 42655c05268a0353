/*
 * Renders the schedule, timer, agenda, action item, participant and file components against the
 * in-memory Graph server. It checks what they show and what they write to its store. Each test
 * seeds or reads StandIn.Store directly, drives a component through the helpers it inherits from
 * AppTest, then waits for the markup or the store to settle. The waits are needed because the
 * components load and save asynchronously.
 */
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph.Models;
using Office365Stub;
using Radzen;
using ValdaDex.Pages;
using ZenleRen.Components.ActionItems;
using ZenleRen.Components.Files;
using ZenleRen.Components.Schedule;
using ZenleRen365.Shared;

namespace ValdaDex.Tests
{
    public class ComponentTests(StandIn standIn) : AppTest(standIn)
    {
        [Fact]
        public async Task Next_weeks_events_run_from_now_to_seven_days_on_by_start_and_the_next_event_is_not_one_under_way()
        {
            // Started ten minutes ago and ending in twenty, this event is under way when the test
            // runs, so it belongs in the week's list but must not be offered as the next event.
            StandIn.Store.Events.Add(new JsonObject
            {
                ["id"] = "under-way", ["subject"] = "Stand-up under way",
                ["start"] = GraphStore.DateTimeTimeZone(DateTime.UtcNow.AddMinutes(-10)), ["end"] = GraphStore.DateTimeTimeZone(DateTime.UtcNow.AddMinutes(20))
            });

            var events = await new ScheduleFunctions().GetNextWeeksEvents(Graph);
            var card = Render<NextEventCard>(p => p.Add(c => c._graph, Graph));

            // Ordered by start, the event under way comes before the two seeded ones.
            Assert.Equal(new[] { "Stand-up under way", "Falcon weekly sync", "Budget review" }, events.Select(e => e.Subject));
            // The card's link names the first event that has not yet started.
            card.WaitForAssertion(() => Assert.Equal("Falcon weekly sync", card.Find("a").TextContent));
        }

        [Fact]
        public void The_timer_counts_down_in_session_holds_while_paused_and_reports_the_time_left()
        {
            // Ten minutes left; the callbacks below move the status along as the page would and
            // record the time each one reports.
            IMeeting meeting = new ZenleRenMeeting { RemainingTime = "00:10:00" };
            TimeSpan paused = default, ended = default;
            var timer = Render<MeetingTimer>(p => p.Add(t => t.runningMeeting, meeting)
                .Add(t => t.Started, _ => meeting.Status = MeetingStatus.InSession)
                .Add(t => t.Paused, left => { paused = left; meeting.Status = MeetingStatus.Paused; })
                .Add(t => t.Ended, left => { ended = left; meeting.Status = MeetingStatus.Ended; }));
            // Reads the countdown the timer shows, parsed as a TimeSpan in the same form as
            // RemainingTime.
            TimeSpan Shown() => TimeSpan.Parse(timer.Find("h2").TextContent);

            Click(timer, "Start");
            // At least two seconds must have ticked off, e.g. 00:10:00 down to 00:09:58, within
            // the five second wait.
            timer.WaitForAssertion(() => Assert.True(Shown() <= TimeSpan.Parse("00:09:58")), TimeSpan.FromSeconds(5));
            Click(timer, "Pause");
            timer.WaitForAssertion(() => Assert.Equal(paused, Shown()));
            var held = paused;
            // While paused, the shown time must not move over a second and a half.
            Thread.Sleep(1500);
            Assert.Equal(held, Shown());

            Click(timer, "Start");
            timer.WaitForAssertion(() => Assert.True(Shown() < held), TimeSpan.FromSeconds(5));
            Click(timer, "End");

            // Once ended the timer offers no buttons, and the time it reported equals both the
            // time shown and the meeting's RemainingTime.
            timer.WaitForAssertion(() => Assert.Empty(timer.FindAll("button")));
            Assert.Equal(Shown(), ended);
            Assert.Equal(ended, TimeSpan.Parse(meeting.RemainingTime));
        }

        [Fact]
        public async Task A_chosen_agenda_starts_each_item_when_the_ones_before_it_have_run()
        {
            await Agenda.SaveAllAsync(Graph, new() { new Agenda { Name = "Weekly sync", Items = { new() { Title = "Welcome", Minutes = 5 }, new() { Title = "Budget", Minutes = 20 }, new() { Title = "Close", Minutes = 5 } } } });
            // Starts at 09:00, so each item starts after the minutes of the items before it:
            // Welcome 09:00, Budget 09:00 + 5 = 09:05, Close 09:05 + 20 = 09:25.
            IMeeting meeting = new ZenleRenMeeting { StartDate = new DateTime(2026, 12, 10, 9, 0, 0) };
            var notified = false;
            meeting.OnChange += () => notified = true;
            var chosen = OpenDialog<AgendaChooser>(new() { ["runningMeeting"] = meeting });
            // The first button in the dialog content picks the one saved agenda.
            Dialogs.WaitForElement(".rz-dialog-content button").Click();

            Assert.Equal("Weekly sync", ((Agenda)await chosen).Name);
            Assert.Equal(new[] { ("Welcome", "09:00"), ("Budget", "09:05"), ("Close", "09:25") }, meeting.MeetingAgenda.Select(i => (i.Title, i.estStartTime.ToString("HH:mm"))));
            // The chooser raised the meeting's OnChange after filling in the agenda.
            Assert.True(notified);
        }

        [Fact]
        public async Task A_new_action_item_goes_to_the_To_Do_list_and_joins_the_meeting_only_when_the_setting_says_so()
        {
            // Both settings run in one test; the title carries the setting, so each pass finds
            // only its own task in the store.
            foreach (var automatically in new[] { false, true })
            {
                Services.GetRequiredService<AppConfiguration>().AddActionItemsToMeetingAutomatically = automatically;
                IMeeting meeting = new ZenleRenMeeting();
                var title = $"Order the banners {automatically}";

                var closedWith = OpenDialog<ActionItemsPicker>(new() { ["runningMeeting"] = meeting });
                Dialogs.WaitForElement("input[name=NewActionItem]").Change(title);
                Click(Dialogs, "add");
                // The task is saved to the To Do list whatever the setting.
                Eventually(() => Assert.Contains(StandIn.Store.TodoTasks, t => (string)t["title"] == title && (string)t["listId"] == "todo-tasks"));
                Click(Dialogs, "Close");

                // The dialog closes with a result only when the setting adds the item to the
                // meeting, and only then is it in meeting.ActionItems.
                Assert.Equal(automatically, await closedWith != null);
                Assert.Equal(automatically ? new[] { title } : new string[0], meeting.ActionItems.Select(a => a.title));
            }
        }

        [Fact]
        public async Task An_added_participant_joins_the_calendar_event_and_the_meeting()
        {
            var id = (string)StandIn.Store.Events[1]["id"];
            // The meeting is built from the event as the server returns it, so its participants
            // start from the stored attendees.
            IMeeting meeting = new ZenleRenMeeting(await Graph.Me.Events[id].GetAsync());

            var form = Render<ZenleRen.Components.Schedule.AddParticipant>(p => p.Add(c => c.MeetingId, id).Add(c => c.runningMeeting, meeting));
            form.Find("input[name=Name]").Change("Lee Gu");
            form.Find("input[name=Email]").Change("lee.gu@contoso.example");
            form.Find("form").Submit();

            // The attendee is written to the stored event, and the meeting's participant list
            // gains the new person last.
            Eventually(() => Assert.Contains("lee.gu@contoso.example", StandIn.Store.Events[1]["attendees"].ToJsonString()));
            Assert.Equal("Lee Gu", meeting.Participants.Last().Name);
        }

        [Fact]
        public async Task The_file_explorer_finds_the_meetings_folder_rather_than_making_a_second()
        {
            var meeting = await Graph.Me.Events[(string)StandIn.Store.Events[0]["id"]].GetAsync();
            var found = new List<DriveItem>();
            // Two renders: the first finds or makes the folder, and the second must find that same
            // one.
            for (int i = 0; i < 2; i++)
            {
                var explorer = Render<FileExplorer>(p => p.Add(c => c.Meeting, meeting).Add(c => c.GraphService, Graph).Add(c => c.MeetingFolderFound, f => found.Add(f)));
                explorer.WaitForAssertion(() => Assert.Equal(i + 1, found.Count));
            }

            Assert.Equal(found[0].Id, found[1].Id);
            // After both renders, the store holds a single folder item.
            Assert.Single(StandIn.Store.Items, item => item["folder"] != null);
        }
    }
}
