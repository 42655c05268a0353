/*
 * Shared meeting model: the lifecycle states, the IMeeting contract that components use to read
 * and change the running meeting, and the small record types it holds. Components change its lists
 * and fields directly, then call Notify so OnChange listeners re-render. MeetingStorage is the
 * shape of a stored meeting.
 */
using Microsoft.Graph;

namespace ZenleRen365.Shared
{
    public enum MeetingStatus
    {
        NotStarted,
        /// <summary>
        /// MeetingTimer counts down only in this state.
        /// </summary>
        InSession,
        Paused,
        Ended
    }

    /// <summary>The running meeting: every state the meeting cards show. The meeting page saves it, through this type, as JSON.</summary>
    public interface IMeeting
    {
        string meetingId { get; set; }
        string Name { get; set; }
        DateTime StartDate { get; set; }
        DateTime EndDate { get; set; }
        TimeSpan Duration { get; }
        MeetingStatus Status { get; set; }
        /// <summary>
        /// A TimeSpan in "c" format, e.g. "00:42:10", which MeetingTimer writes each second and
        /// parses on its next parameter set.
        /// </summary>
        string RemainingTime { get; set; }
        string Notes { get; set; }
        bool NotesMinimized { get; set; }
        List<AdditionalNote> AdditionalNotes { get; set; }
        List<MeetingAgendaItems> MeetingAgenda { get; set; }
        List<MeetingParticipant> Participants { get; set; }
        List<ZenleRenTask> ActionItems { get; set; }
        List<MeetingDecision> Decisions { get; set; }
        string ProjectId { get; set; }
        string ProjectName { get; set; }
        string MeetingFolderId { get; set; }
        string binderdocId { get; set; }
        bool BinderFinalized { get; set; }
        bool descriptionUpdated { get; set; }
        string FunctionsGuid { get; set; }
        string GuestURL { get; set; }

        /// <summary>
        /// Raised through Notify; changing a list or field without calling Notify leaves listeners
        /// unaware.
        /// </summary>
        event Action OnChange;

        void AddNote(string html, string author);
        void Notify();
        Task ReloadAsync(GraphServiceClient graph);
    }

    public class AdditionalNote
    {
        public string Note { get; set; }
        public string Author { get; set; }
        public DateTime Time { get; set; }
    }

    public class MeetingParticipant
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class MeetingDecision
    {
        public string Title { get; set; }
        /// <summary>
        /// AddDecision offers Agreed, Pending or Rejected.
        /// </summary>
        public string Status { get; set; }
    }

    public class MeetingAgendaItems
    {
        public string Title { get; set; }
        public int Minutes { get; set; }
        /// <summary>
        /// Set by AgendaChooser as the meeting start plus the minutes of all earlier items.
        /// </summary>
        public DateTime estStartTime { get; set; }
    }

    /// <summary>The meeting as the meeting store (behind the guest link) keeps it</summary>
    public class MeetingStorage
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        public string ZenleRenMeeting { get; set; }
    }
}
