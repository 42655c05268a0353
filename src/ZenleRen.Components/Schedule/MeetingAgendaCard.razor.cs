/*
 * Card of the running meeting's agenda. Its button opens AgendaChooser in a dialog and passes the
 * chosen agenda up through AgendaChosen.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class MeetingAgendaCard
    {
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Parameter] public bool GuestMode { get; set; }
        [Parameter] public EventCallback<Agenda> AgendaChosen { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        private async Task ChooseAgenda()
        {
            Agenda chosen = await dialogService.OpenAsync<AgendaChooser>(Loc["ChooseAgenda"], new Dictionary<string, object> { { "runningMeeting", runningMeeting } });
            // The result is null when the dialog closes without a choice; the parent is then not
            // told.
            if (chosen != null)
            {
                await AgendaChosen.InvokeAsync(chosen);
            }
        }
    }
}
