/*
 * Card that fills the shared DataService from Graph on first render. loading stays true until that
 * finishes, so the markup can show a wait state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ValdaDex.Services;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class UpcomingMeetingsCard
    {
        [Inject] private DataService _data { get; set; }
        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private bool loading = true;

        protected override async Task OnInitializedAsync()
        {
            await _data.PopulateData(_graph);
            loading = false;
        }
    }
}
