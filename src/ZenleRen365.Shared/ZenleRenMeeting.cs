/*
 * Holds one meeting's state for the app: its timing, agenda, notes, participants, action items and
 * decisions, filled from a Microsoft Graph calendar event. Both the event constructor and
 * ReloadAsync go through Load, which sets only the id, name, start, end and participant list and
 * leaves notes, agenda and the other fields as they were. Callers change the lists directly and
 * then call Notify so that OnChange handlers can refresh.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ZenleRen365.Shared
{
    public class ZenleRenMeeting : IMeeting
    {
        public string meetingId { get; set; }
        public string Name { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Worked out on each read, for example a start of 09:00 and an end of 10:30 give 1:30.
        /// </summary>
        public TimeSpan Duration => EndDate - StartDate;
        public MeetingStatus Status { get; set; } = MeetingStatus.NotStarted;
        public string RemainingTime { get; set; }
        public string Notes { get; set; }
        public bool NotesMinimized { get; set; } = true;
        public List<AdditionalNote> AdditionalNotes { get; set; } = new List<AdditionalNote>();
        public List<MeetingAgendaItems> MeetingAgenda { get; set; } = new List<MeetingAgendaItems>();
        public List<MeetingParticipant> Participants { get; set; } = new List<MeetingParticipant>();
        public List<ZenleRenTask> ActionItems { get; set; } = new List<ZenleRenTask>();
        public List<MeetingDecision> Decisions { get; set; } = new List<MeetingDecision>();
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string MeetingFolderId { get; set; }
        public string binderdocId { get; set; }
        public bool BinderFinalized { get; set; }
        public bool descriptionUpdated { get; set; }
        public string FunctionsGuid { get; set; }
        public string GuestURL { get; set; }

        public event Action OnChange;

        public ZenleRenMeeting()
        {
        }

        public ZenleRenMeeting(Event graphEvent)
        {
            Load(graphEvent);
            // The "hh" format shows only the hours part, so 90 minutes gives "01:30" and a 25-hour
            // span gives "01:00". ReloadAsync does not set this again.
            RemainingTime = Duration.ToString("hh\\:mm");
        }

        private void Load(Event graphEvent)
        {
            meetingId = graphEvent.Id;
            Name = graphEvent.Subject;
            // Parse uses the current culture, and the event's time-zone field is not read, so the
            // result has Kind Unspecified.
            StartDate = DateTime.Parse(graphEvent.Start.DateTime);
            EndDate = DateTime.Parse(graphEvent.End.DateTime);
            // A null attendee list gives an empty list, and an attendee with no email address gets
            // a null Name and Email.
            Participants = (graphEvent.Attendees ?? new List<Attendee>())
                .Select(a => new MeetingParticipant { Name = a.EmailAddress?.Name, Email = a.EmailAddress?.Address }).ToList();
        }

        /// <summary>Refresh the meeting from its calendar event</summary>
        public async Task ReloadAsync(GraphServiceClient graph)
        {
            // Looks the event up by meetingId, so meetingId must already be set; Load then
            // replaces Participants with a new list.
            Load(await graph.Me.Events[meetingId].GetAsync());
        }

        public void AddNote(string html, string author)
        {
            // The time is stamped in the machine's local time.
            AdditionalNotes.Add(new AdditionalNote { Note = html, Author = author, Time = DateTime.Now });
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void Notify() => OnChange?.Invoke();
    }
}
