/*
 * Card of the meeting's participants. Its button opens AddParticipant with the meeting's calendar
 * id and the meeting itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class ParticipantsCard
    {
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Parameter] public bool GuestMode { get; set; }
        [Parameter] public EventCallback ParticipantAdded { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        private async Task AddParticipant()
        {
            var added = await dialogService.OpenAsync<AddParticipant>(Loc["AddParticipant"],
                new Dictionary<string, object> { { "MeetingId", runningMeeting.meetingId }, { "runningMeeting", runningMeeting } });
            // The result is null when the dialog is dismissed; AddParticipant closes with a person
            // only after Graph has been updated.
            if (added != null)
            {
                await ParticipantAdded.InvokeAsync();
            }
        }
    }
}
