/*
 * Shows the team management page for the team whose id comes from the route, handing that id to
 * TeamDetail, and redirects to the root page when the user's identity has no authentication type.
 */
using ZenleRen.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdaDex.Pages
{
    [Route("/team/{id}")]
    public class Team : ComponentBase
    {
        [Inject] AuthenticationStateProvider _authState { get; set; }
        [Inject] NavigationManager _navman { get; set; }
        [Parameter] public string id { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h2>Team Management</h2>\n");
            builder.OpenComponent<TeamDetail>(1);
            // The id is passed on as the raw route string; no parsing or checking happens here.
            builder.AddAttribute(2, "TeamId", id);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            var auth = await _authState.GetAuthenticationStateAsync();
            if (String.IsNullOrEmpty(auth.User.Identity.AuthenticationType))
            {
                _navman.NavigateTo("/", false, false);
            }
        }
    }
}
