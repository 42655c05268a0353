/*
 * Dialog form that adds a person both to the Outlook event with id MeetingId and to the running
 * meeting. The event is read first, the new required attendee is appended to its attendee list,
 * and the full list is patched back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph.Models;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class AddParticipant
    {
        [Parameter] public string MeetingId { get; set; }
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private MeetingParticipant model = new();

        /// <summary>Adds the person to the calendar event's attendees and to the running meeting</summary>
        private async Task OnSubmit(MeetingParticipant participant)
        {
            var meeting = await _graph.Me.Events[MeetingId].GetAsync();
            // Attendees may be null; a new list then holds just this person.
            var attendees = meeting.Attendees ?? new List<Attendee>();
            attendees.Add(new Attendee { Type = AttendeeType.Required, EmailAddress = new EmailAddress { Name = participant.Name, Address = participant.Email } });
            // The patch carries the existing attendees plus the new one, so no one already invited
            // is left out.
            await _graph.Me.Events[MeetingId].PatchAsync(new Event { Attendees = attendees });
            // The running meeting changes only after Graph accepts the patch. If a call throws,
            // neither list changes and the dialog stays open.
            runningMeeting.Participants.Add(participant);
            dialogService.Close(participant);
        }
    }
}
