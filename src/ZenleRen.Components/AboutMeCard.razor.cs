/*
 * Card for the signed-in user. On first render it fills the shared ZenleRenUser from Graph before
 * its markup reads it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    public partial class AboutMeCard
    {
        [Inject] private ZenleRenUser thisUser { get; set; }
        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await thisUser.PopulateAsync(_graph);
        }
    }
}
