/*
 * Card of the user's Planner plans, read once on first render with the Graph client passed in by
 * the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    public partial class ProjectsCard
    {
        [Parameter] public Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private List<PlannerPlan> plans;

        protected override async Task OnInitializedAsync()
        {
            plans = (await _graph.Me.Planner.Plans.GetAsync()).Value;
        }
    }
}
