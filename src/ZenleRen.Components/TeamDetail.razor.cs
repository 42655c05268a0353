/*
 * Detail view of one Microsoft Teams team. Each time TeamId is set, it reloads the team's members
 * and then the team itself from Graph, so a new id refreshes both.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    public partial class TeamDetail
    {
        [Parameter] public string TeamId { get; set; }
        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private Team team;
        private List<ConversationMember> members;

        protected override async Task OnParametersSetAsync()
        {
            members = (await _graph.Teams[TeamId].Members.GetAsync()).Value;
            team = await _graph.Teams[TeamId].GetAsync();
        }
    }
}
