/*
 * Card of the user's next event: of the coming seven days' events, ordered by start, it keeps the
 * first that starts after now, or null if none does.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class NextEventCard
    {
        [Parameter] public Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private Event next;

        protected override async Task OnInitializedAsync()
        {
            var events = await new ScheduleFunctions().GetNextWeeksEvents(_graph);
            next = events.FirstOrDefault(e => ScheduleFunctions.Start(e) > DateTime.Now);
        }
    }
}
