/*
 * Card of the user's open action items, loaded through the shared ZenleRenActionItems service with
 * the Graph client passed in by the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components.ActionItems
{
    public partial class ActionItemsCard
    {
        [Parameter] public Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private ZenleRenActionItems _actionitems { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private List<ZenleRenTask> open;

        protected override async Task OnInitializedAsync()
        {
            await _actionitems.LoadItemsAsync(_graph);
            // Completed items are dropped. ToList makes a separate list, so the service's own list
            // is not filtered.
            open = _actionitems.ActionItems.Where(a => !a.Completed).ToList();
        }
    }
}
