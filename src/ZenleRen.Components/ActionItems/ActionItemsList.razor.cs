/*
 * Table of all of the user's action items, loaded through the shared service; clicking a row opens
 * that item's page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components.ActionItems
{
    public partial class ActionItemsList
    {
        [Parameter] public Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private ZenleRenActionItems _actionitems { get; set; }
        [Inject] private NavigationManager _navman { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private List<ZenleRenTask> items;

        protected override async Task OnInitializedAsync()
        {
            await _actionitems.LoadItemsAsync(_graph);
            // A reference to the service's list, not a copy, so changes made to either one show in
            // both.
            items = _actionitems.ActionItems;
        }

        private void SelectRow(ZenleRenTask item)
        {
            // The route carries the item's id, e.g. an id "abc" opens /actionitem/abc.
            _navman.NavigateTo($"/actionitem/{item.id}");
        }
    }
}
