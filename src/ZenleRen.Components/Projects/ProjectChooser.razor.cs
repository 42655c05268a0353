/*
 * Dialog listing the user's Planner plans. Choosing one links it to the running meeting and closes
 * the dialog with that plan as the result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph.Models;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Projects
{
    public partial class ProjectChooser
    {
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private List<PlannerPlan> plans;

        protected override async Task OnInitializedAsync()
        {
            // Only the page of plans that this single request returns is kept.
            plans = (await _graph.Me.Planner.Plans.GetAsync()).Value;
        }

        private void Choose(PlannerPlan plan)
        {
            runningMeeting.ProjectId = plan.Id;
            runningMeeting.ProjectName = plan.Title;
            // Notify runs after both fields are set, so OnChange listeners see the id and name
            // together.
            runningMeeting.Notify();
            dialogService.Close(plan);
        }
    }
}
