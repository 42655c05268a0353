/*
 * Renders the home dashboard at the site root for signed-in users, or a pre-login page for
 * anonymous visitors. AuthorizeView chooses between the two fragments from the authentication
 * state, so no dashboard card is built for a visitor who is not signed in. The authorized view
 * arranges the cards in a responsive Bootstrap grid. It hands the injected Graph client to the
 * cards that take it as a parameter, and also gives the schedule card the dialog service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValdaDex.Services;
using System.Security.Principal;
using Radzen;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen.Components;
using ZenleRen.Components.Schedule;
using ZenleRen365.Shared;
using ZenleRen.Components.ActionItems;
using Microsoft.Kiota.Abstractions;

namespace ValdaDex.Pages
{
    [Route("/")]
    public class Index : ComponentBase
    {
        [Inject]
        DataService _data { get; set; }
        [Inject]
        IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Inject]
        DialogService _dialogService { get; set; }
        [Inject]
        AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        /// <summary>
        /// Passed down to several cards below as their _graph parameter.
        /// </summary>
        [Inject]
        GraphServiceClient _graph { get; set; }
        


        public Todo ToDoItems { get; set; }


        /// <summary>
        /// Awaits the authentication state once during initialization. The result stays in a local
        /// variable; what is shown is decided by AuthorizeView in the render tree.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var LoggedIn = (await AuthenticationStateProvider.GetAuthenticationStateAsync()).User.Identity.IsAuthenticated;
        }

        /// <summary>
        /// The sequence numbers have gaps, but Blazor's diffing only needs them to be unique,
        /// stable literals.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<PreLoginHomePage>(2);
                content.CloseComponent();
            }));
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                // First row: three col-xl-4 cards fill the 12-column width on extra-large screens.
                // At lg each card takes 6 columns, so the third wraps onto a new line.
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "row");
                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "col-xl-4 col-lg-6 py-2");
                content.OpenComponent<UpcomingMeetingsCard>(10);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(11, "\n            ");
                content.OpenElement(12, "div");
                content.AddAttribute(13, "class", "col-xl-4 col-lg-6 py-2");
                content.OpenComponent<ActionItemsCard>(15);
                // The attribute name must match the card's parameter name exactly, or Blazor
                // throws when it sets parameters.
                content.AddAttribute(16, "_graph", _graph);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(17, "\n            ");
                content.OpenElement(18, "div");
                content.AddAttribute(19, "class", "col-xl-4 col-lg-6 py-2");
                content.OpenComponent<ProjectsCard>(21);
                content.AddAttribute(22, "_graph", _graph);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(23, "\n        ");
                // Second row: on xl the schedule takes 9 of 12 columns and the side column takes
                // 3. At lg the schedule spans the full row and the side column drops below it at
                // half width.
                content.OpenElement(24, "div");
                content.AddAttribute(25, "class", "row");
                content.OpenElement(27, "div");
                content.AddAttribute(28, "class", "col-xl-9 col-lg-12 py-2");
                content.OpenComponent<ScheduleCard>(30);
                content.AddAttribute(31, "_graph", _graph);
                // The schedule also receives the page's injected dialog service instance, so any
                // dialogs it opens use that same instance.
                content.AddAttribute(32, "DialogService", _dialogService);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(33, "\n            \n            ");
                content.OpenElement(34, "div");
                content.AddAttribute(35, "class", "col-xl-3 col-lg-6");
                // The side column nests two full-width rows, so NextEventCard and AboutMeCard
                // stack vertically within the 3-column width.
                content.OpenElement(37, "div");
                content.AddAttribute(38, "class", "row");
                content.OpenElement(40, "div");
                content.AddAttribute(41, "class", "col-xl-12 py-2");
                content.OpenComponent<NextEventCard>(43);
                content.AddAttribute(44, "_graph", _graph);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(45, "\n                ");
                content.OpenElement(46, "div");
                content.AddAttribute(47, "class", "row");
                content.OpenElement(49, "div");
                content.AddAttribute(50, "class", "col-xl-12 py-2");
                content.OpenComponent<AboutMeCard>(52);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
