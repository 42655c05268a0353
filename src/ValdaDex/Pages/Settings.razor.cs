/*
 * Renders the settings page as hand-built Blazor markup. It shows a localized heading card, then a
 * row holding a feature-toggle card and an application-behavior card. Each card is built from
 * Radzen checkboxes bound to boolean properties of the injected AppConfiguration. BuildRenderTree
 * lays out the cards and calls AddToggle once per setting, passing the current value, a setter
 * lambda and a getter expression for the same property, so each checkbox writes straight back into
 * the shared configuration object. OnInitializedAsync sends users whose identity has no
 * authentication type to the root page.
 */
using System.Linq.Expressions;
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Radzen.Blazor;

namespace ValdaDex.Pages
{
    [Route("/settings")]
    public class Settings : ComponentBase
    {
        [Inject] AuthenticationStateProvider _authState { get; set; }
        [Inject] NavigationManager _navman { get; set; }
        [Inject] AppConfiguration config { get; set; }
        [Inject] IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals that the diffing algorithm uses to match frames
        /// between renders, so they must stay constant and rise within each builder; adding an
        /// element means picking unused numbers rather than renumbering freely.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row py-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12");
            builder.OpenComponent<RadzenCard>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(6, "h3");
                card.AddContent(7, Loc["Settings"].Value);
                card.CloseElement();
                card.AddMarkupContent(8, "\n");
                card.OpenElement(9, "p");
                card.AddContent(10, Loc["UseThisSection"].Value);
                card.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col-12 col-md-6 col-lg-3");
            builder.OpenComponent<RadzenCard>(16);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(card =>
            {
                card.AddMarkupContent(18, "<h3>Feature toggles</h3>\n");
                card.AddMarkupContent(19, "<p>Use this section to turn features on and off</p>\n");
                card.OpenElement(20, "div");
                card.AddAttribute(21, "class", "row");
                // Each toggle gets its own sequence, 22 to 32, because AddToggle opens a region
                // with it; the value, setter and getter must all name the same property, or the
                // checkbox would show one setting and change another.
                AddToggle(card, 22, "FT_Actionitems", config.ActionItems, v => config.ActionItems = v, () => config.ActionItems, "ActionItems");
                AddToggle(card, 23, "FT_ActiveMeeting", config.ActiveMeeting, v => config.ActiveMeeting = v, () => config.ActiveMeeting, "ActiveMeeting");
                AddToggle(card, 24, "FT_Agendas", config.Agendas, v => config.Agendas = v, () => config.Agendas, "Agendas");
                AddToggle(card, 25, "FT_Calendar", config.Calendar, v => config.Calendar = v, () => config.Calendar, "Calendar");
                AddToggle(card, 26, "FT_Dashboard", config.Dashboard, v => config.Dashboard = v, () => config.Dashboard, "Dashboard");
                AddToggle(card, 27, "FT_Meetings", config.Meetings, v => config.Meetings = v, () => config.Meetings, "Meetings");
                // Organizations, Partners and Administration are passed true for disabled, so
                // their checkboxes show the current value but cannot be changed here.
                AddToggle(card, 28, "FT_Organizations", config.Organizations, v => config.Organizations = v, () => config.Organizations, "Organizations", true);
                AddToggle(card, 29, "FT_Partners", config.Partners, v => config.Partners = v, () => config.Partners, "Partners", true);
                AddToggle(card, 30, "FT_Teams", config.Teams, v => config.Teams = v, () => config.Teams, "Teams");
                AddToggle(card, 31, "FT_Projects", config.Projects, v => config.Projects = v, () => config.Projects, "Projects");
                AddToggle(card, 32, "FT_Administration", config.Administration, v => config.Administration = v, () => config.Administration, "Administration", true);
                card.CloseElement();
            }));
            builder.CloseComponent();
            // Closes only the column div; the row opened at sequence 12 stays open so the behavior
            // card below sits beside this one in the same row.
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-12 col-md-6 col-lg-9");
            builder.OpenComponent<RadzenCard>(36);
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(card =>
            {
                card.AddMarkupContent(38, "<h3>Application behavior</h3>\n");
                AddToggle(card, 39, "FT_AddActionItemsToMeetingAutomatically", config.AddActionItemsToMeetingAutomatically, v => config.AddActionItemsToMeetingAutomatically = v, () => config.AddActionItemsToMeetingAutomatically, "AddNewActionItemstoMeetingAuto");
                AddToggle(card, 40, "FT_MeetingNotesChatMode", config.MeetingNotesChatMode, v => config.MeetingNotesChatMode = v, () => config.MeetingNotesChatMode, "MeetingNotesChatMode");
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The region makes the inner sequence numbers 0 to 11 local to this call, so every toggle
        /// can reuse them without colliding. Disabled is written only when true, and skipping
        /// sequence 4 otherwise is allowed. The ValueChanged callback is created with this page as
        /// receiver, so after setValue runs the page re-renders and the checkbox shows the new
        /// value. The label's Component attribute uses the same name as the checkbox Name, tying
        /// the label to its checkbox.
        /// </summary>
        private void AddToggle(RenderTreeBuilder builder, int sequence, string name, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression, string labelKey, bool disabled = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.OpenComponent<RadzenCheckBox<bool>>(2);
            builder.AddAttribute(3, "Name", name);
            if (disabled)
            {
                builder.AddAttribute(4, "Disabled", true);
            }
            builder.AddAttribute(5, "Value", value);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(7, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n");
            builder.OpenComponent<RadzenLabel>(9);
            builder.AddAttribute(10, "Text", Loc[labelKey].Value);
            builder.AddAttribute(11, "Component", name);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A user whose identity carries a null or empty AuthenticationType counts as not signed in
        /// and is sent to the root page without a forced reload and without replacing the history
        /// entry.
        /// </summary>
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
