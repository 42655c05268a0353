/*
 * Guards the scheduler page by reading the current authentication state on initialization and
 * sending users with no authentication type back to the root page.
 */
using ZenleRen.Components.Schedule;
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using Microsoft.Graph.Me.SendMail;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Threading.Tasks;

namespace ValdaDex.Pages
{
    public partial class Scheduler
    {

        [Inject]
        private AuthenticationStateProvider _authState { get; set; }
        [Inject]
        private NavigationManager _navman { get; set; }
        [Inject]
        private GraphServiceClient _graph { get; set; }

        [Inject]
        private Radzen.DialogService DialogService { get; set; }


        protected override async Task OnInitializedAsync()
        {
            var authen_state = await _authState.GetAuthenticationStateAsync();
            // Matches ClaimsIdentity.IsAuthenticated, which is false exactly when
            // AuthenticationType is null or empty.
            if (string.IsNullOrEmpty(authen_state.User.Identity.AuthenticationType))
            {
                // Neither forces a reload nor replaces the history entry, and nothing else runs
                // after it.
                _navman.NavigateTo($"/", false, false);
            }
        }
    }
}
