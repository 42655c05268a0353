/*
 * Tests that check four things. A meeting built from a Graph event exposes its id, subject, times,
 * attendees and remaining time. Added notes raise OnChange only through Notify. The IMeeting state
 * survives JSON. MeetingBinder's static fields end up in a Word document.
 */
using System.Text.Json;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;

namespace ValdaDex.Tests
{
    /// <summary>
    /// xUnit runs test classes in the same named collection one after another, so tests that set
    /// MeetingBinder's static fields do not run at the same time.
    /// </summary>
    [Collection("MeetingBinder, a static class")]
    public class SharedTests
    {
        /// <summary>
        /// The event runs from 09:00 to 10:30 UTC, a 90-minute span, and has a single attendee.
        /// </summary>
        private static Event GraphEvent() => new()
        {
            Id = "evt-1", Subject = "Falcon sync",
            Start = new DateTimeTimeZone { DateTime = "2026-12-10T09:00:00.0000000", TimeZone = "UTC" },
            End = new DateTimeTimeZone { DateTime = "2026-12-10T10:30:00.0000000", TimeZone = "UTC" },
            Attendees = new() { new Attendee { EmailAddress = new EmailAddress { Name = "Megan Bowen", Address = "megan@contoso.example" } } }
        };

        [Fact]
        public void A_meeting_made_from_an_event_holds_its_subject_times_attendees_and_time_left()
        {
            var meeting = new ZenleRenMeeting(GraphEvent());

            Assert.Equal(("evt-1", "Falcon sync", MeetingStatus.NotStarted), (meeting.meetingId, meeting.Name, meeting.Status));
            Assert.Equal(TimeSpan.FromMinutes(90), meeting.Duration);
            // For a meeting that has not started, the expected remaining time is the whole 90
            // minutes written as hours and minutes.
            Assert.Equal("01:30", meeting.RemainingTime);
            Assert.Equal("megan@contoso.example", Assert.Single(meeting.Participants).Email);
            // Passing true marks every attendee in the send list as one to send to.
            Assert.True(new AttendeeSendList(GraphEvent().Attendees, true).Attendees.All(a => a.Send));
        }

        [Fact]
        public void AddNote_appends_an_entry_and_Notify_raises_OnChange()
        {
            IMeeting meeting = new ZenleRenMeeting(GraphEvent());
            var changes = 0;
            meeting.OnChange += () => changes++;

            meeting.AddNote("<p>Started</p>", "Alex Wilber");
            // AddNote on its own must not raise OnChange.
            Assert.Equal(0, changes);
            meeting.Notify();

            Assert.Equal(1, changes);
            var note = Assert.Single(meeting.AdditionalNotes);
            Assert.Equal(("<p>Started</p>", "Alex Wilber"), (note.Note, note.Author));
        }

        [Fact]
        public void The_state_the_cards_show_survives_a_JSON_round_trip_through_IMeeting()
        {
            IMeeting meeting = new ZenleRenMeeting(GraphEvent())
            {
                Status = MeetingStatus.Paused, Notes = "Budget first", RemainingTime = "00:42:00", NotesMinimized = false,
                ProjectId = "plan-1", ProjectName = "Falcon board", MeetingFolderId = "folder-1", FunctionsGuid = "guid-1", BinderFinalized = true
            };
            meeting.AddNote("<p>Paused</p>", "Alex Wilber");
            meeting.MeetingAgenda.Add(new MeetingAgendaItems { Title = "Welcome", Minutes = 5, estStartTime = meeting.StartDate });
            meeting.Decisions.Add(new MeetingDecision { Title = "Launch in May", Status = "Agreed" });
            meeting.ActionItems.Add(new ZenleRenTask { id = "t1", title = "Book the venue" });

            // The declared type is IMeeting, so only IMeeting's members are written.
            var json = JsonSerializer.Serialize(meeting);
            var loaded = JsonSerializer.Deserialize<ZenleRenMeeting>(json);

            // Writing the loaded meeting through IMeeting again and comparing the JSON checks
            // every written member came back unchanged.
            Assert.Equal(json, JsonSerializer.Serialize<IMeeting>(loaded));
        }

        [Fact]
        public void The_binder_is_a_word_document_with_the_meeting_fields()
        {
            // These are static fields that CreateParts reads, so they must be set first.
            MeetingBinder.MeetingTitle = "Falcon sync";
            MeetingBinder.MeetingOrganizer = "Alex Wilber";
            MeetingBinder.ScheduledStart = "Thursday 10 Dec 2026 09:00";
            MeetingBinder.MeetingBody = "<html><body><p>Bring the budget &amp; the plan</p></body></html>";
            using var stream = new MemoryStream();
            // Disposing the document flushes its parts into the stream before it is reopened.
            using (var document = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                MeetingBinder.CreateParts(document);
            }

            // The stream is rewound so Open reads the package from its start.
            stream.Position = 0;
            using var reopened = WordprocessingDocument.Open(stream, false);
            var text = reopened.MainDocumentPart.Document.Body.InnerText;
            Assert.Contains("Falcon sync", text);
            Assert.Contains("Organizer: Alex Wilber", text);
            Assert.Contains("Scheduled start: Thursday 10 Dec 2026 09:00", text);
            // The HTML entity &amp; must come out as a plain & in the document text.
            Assert.Contains("Bring the budget & the plan", text);
        }
    }
}
