/*
 * Shows one action item picked by the route id. On setup it checks the sign-in state. It then
 * loads action items through the injected collection using the Graph client and selects the
 * matching item. A right-click menu offers localized item actions.
 */
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using Radzen;

namespace ValdaDex.Pages
{
    [Route("/actionitem/{actionitemid}")]
    public partial class ActionItem
    {
        [Inject]
        private NavigationManager _navman { get; set; }

        [Parameter]
        public string? actionitemid { get; set; }

        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; }
        /// <summary>
        /// Starts as a blank task so the markup has something to bind to before loading ends, or
        /// when no item matches.
        /// </summary>
        public ZenleRenTask thisItem { get; set; } = new ZenleRenTask();

        [Inject] private ContextMenuService contextMenuService { get; set; }
        [Inject] private ZenleRenActionItems _actionitems { get; set; }

        private void ShowContextMenuWithItems(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            // Each entry carries a number from 1 to 4 as its Value, which OnMenuItemClick receives
            // to tell the choices apart.
            contextMenuService.Open(args, new List<ContextMenuItem>() {
            new ContextMenuItem() { Text = Loc["Copy"], Value = 1},
            new ContextMenuItem() { Text = Loc["Move"], Value = 2},
            new ContextMenuItem() { Text = Loc["Copy Link"], Value = 3},
            new ContextMenuItem() { Text = Loc["Delete"], Value = 4} }, OnMenuItemClick);
        }
        private void OnMenuItemClick(MenuItemEventArgs args)
        {
        }   
        [Inject]
        private IStringLocalizer<ZenleRen365.Shared.zenleRen365Strings> Loc { get; set; }

        [Inject]
        private AuthenticationStateProvider _authState { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var state = await _authState.GetAuthenticationStateAsync();

            Console.WriteLine("Attempted to get state");
            Console.WriteLine(state.User.Identity.AuthenticationType);
            // An empty authentication type means no signed-in user, so the page sends the browser
            // to the root and skips the Graph load.
            if (string.IsNullOrEmpty(state.User.Identity.AuthenticationType)) { 
                _navman.NavigateTo("/", false, false);
                return; }

            await _actionitems.LoadItemsAsync(_graph);
            // FirstOrDefault falls back to the current blank task, so thisItem is never null. For
            // example, an id missing from the loaded list leaves the blank task in place.
            thisItem = _actionitems.ActionItems.Where(a => a.id == actionitemid).FirstOrDefault(thisItem);
        }
    }
}
