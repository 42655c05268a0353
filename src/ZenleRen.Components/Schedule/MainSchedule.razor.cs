/*
 * Full calendar view. The scheduler asks for each date range it shows, the Graph events of that
 * range replace the appointments, and selecting one opens its meeting page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class MainSchedule
    {
        [Parameter] public Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Parameter] public DialogService dialogService { get; set; }
        [Inject] private NavigationManager _navman { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private List<ScheduleAppointment> appointments = new();

        /// <summary>Loads the events of the range the scheduler shows</summary>
        private async Task OnLoadData(SchedulerLoadDataEventArgs args)
        {
            // The list is replaced, not merged, so moving to another range drops the earlier
            // range's appointments.
            appointments = (await ScheduleFunctions.GetEventsAsync(_graph, args.Start, args.End)).Select(ScheduleAppointment.From).ToList();
        }

        private void OnAppointmentSelect(SchedulerAppointmentSelectEventArgs<ScheduleAppointment> args)
        {
            // The meeting page is addressed by the Graph event id.
            _navman.NavigateTo($"/Meeting/{args.Data.Id}");
        }
    }
}
