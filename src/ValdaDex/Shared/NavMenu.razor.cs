/*
 * Code-behind for the navigation menu that passes every item click to the parent through OnClick.
 */
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen.Blazor;
using Radzen;

namespace ValdaDex.Shared
{
    public partial class NavMenu
    {
        [Parameter]
        public EventCallback OnClick { get; set; }
        [Inject]
        private AppConfiguration _config { get; set; }
        [Inject]
        private IStringLocalizer<ZenleRen365.Shared.zenleRen365Strings> Loc { get; set; }
        private void itemClicked(MenuItemEventArgs e)
        {
            // The call is not awaited, so this handler returns before the parent's callback
            // finishes.
            OnClick.InvokeAsync();
        }
    }
}
