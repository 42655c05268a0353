/*
 * Card of this week's calendar events, loaded once on first render. Selecting one opens its
 * meeting page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class ScheduleCard
    {
        [Parameter] public Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Parameter] public DialogService DialogService { get; set; }
        [Inject] private NavigationManager _navman { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private List<ScheduleAppointment> appointments = new();

        protected override async Task OnInitializedAsync()
        {
            // DayOfWeek counts Sunday as 0, so the week starts on Sunday. On a Wednesday (3) it
            // goes back three days, and the window runs seven days from that midnight.
            var weekStart = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
            appointments = (await ScheduleFunctions.GetEventsAsync(_graph, weekStart, weekStart.AddDays(7))).Select(ScheduleAppointment.From).ToList();
        }

        private void OnAppointmentSelect(SchedulerAppointmentSelectEventArgs<ScheduleAppointment> args)
        {
            _navman.NavigateTo($"/Meeting/{args.Data.Id}");
        }
    }
}
