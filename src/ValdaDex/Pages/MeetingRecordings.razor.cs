/*
 * Blazor page that lists the files in a "Recordings" folder at the root of the signed-in user's
 * OneDrive, fetched through Microsoft Graph. OnInitializedAsync sends unauthenticated users to the
 * site root. For other users it finds the folder, or creates it, and collects every child across
 * all result pages into Recordings. The loading flag stays true until that finishes. The
 * hand-built render tree shows a localized heading with a count, then either a progress bar or a
 * sortable, filterable Radzen grid.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;

namespace ValdaDex.Pages;

[Route("/MeetingRecordings")]
public class MeetingRecordings : ComponentBase
{
    private DriveItem? Root;
    private DriveItem? Parent;

    [Inject]
    private AuthenticationStateProvider _authState { get; set; }

    [Inject]
    private NavigationManager _navman { get; set; }

    [Inject]
    private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

    [Inject]
    private GraphServiceClient _graph { get; set; }

    protected override async Task OnInitializedAsync()
    {
        var authstate = await _authState.GetAuthenticationStateAsync();

        // An identity without an authentication type counts as signed out, so the user is
        // redirected and no Graph calls are made.
        if (string.IsNullOrEmpty(authstate.User.Identity.AuthenticationType))
        {
            _navman.NavigateTo("/", false);
            return;
        }

        // Expanding root together with its children lets the folder lookup below run in memory
        // instead of needing another request.
        var drive = await _graph.Me.Drive.GetAsync(c => c.QueryParameters.Expand = new[] { "root($expand=children)" });
        Parent = drive.Root;
        Root = Parent;
        // Root is passed as the FirstOrDefault fallback, so getting Root back means no child is
        // named exactly "Recordings". The comparison is case-sensitive.
        var recordingsfolder = drive.Root.Children.Where(a => a.Name == "Recordings").FirstOrDefault(Root);
        // This is a reference comparison against the fallback object, so it is true only when the
        // lookup found nothing.
        if (recordingsfolder == Root) // create a new folder
        {
            // The "rename" conflict behavior asks Graph to choose another name instead of failing
            // if the name is already taken.
            DriveItem newFolder = new()
            {
                Name = "Recordings",
                Folder = new Folder(),
                AdditionalData = new Dictionary<string, object>()
                {
                    {"@microsoft.graph.conflictBehavior", "rename"}
                }
            };
            recordingsfolder = await _graph.Drives[drive.Id].Items[Root.Id].Children.PostAsync(newFolder);
        }
        // This returns only the first page of children. The iterator below follows the remaining
        // pages.
        var page = await _graph.Drives[drive.Id].Items[recordingsfolder.Id].Children.GetAsync();
        
        // The callback returns true so iteration goes on until every page has been read, appending
        // each item in the order Graph returns it.
        var iterator = PageIterator<DriveItem, DriveItemCollectionResponse>.CreatePageIterator(_graph, page, (d) =>
        {
            Recordings.Add(d);
            return true;
        });
        await iterator.IterateAsync();
        // Cleared only after all pages are read. The component re-renders once initialization
        // completes, which swaps the progress bar for the grid.
        loading = false;
    }

    public List<DriveItem> Recordings { get; set; } = new();
    bool loading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        // The card's content is supplied as a RenderFragment method, so it is rebuilt from current
        // state on each render.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderCardContent);
        builder.CloseComponent();
    }

    private void RenderCardContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "h3");
        builder.AddContent(3, Loc["Recordings"].Value);
        builder.AddContent(4, " [");
        // Shows how many items have been collected, for example "[3]" once three recordings are
        // loaded.
        builder.AddContent(5, Recordings.Count);
        builder.AddContent(6, "]");
        builder.CloseElement();

        builder.OpenElement(8, "p");
        builder.AddContent(9, Loc["RecordingsInfo"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(10, "<br>");

        // While loading, the card holds only the heading, the info text and a progress bar, and
        // the early return skips the grid.
        if (loading)
        {
            builder.OpenComponent<RadzenProgressBar>(11);
            builder.AddAttribute(12, "Value", 100d);
            builder.AddAttribute(13, "ShowValue", false);
            builder.AddAttribute(14, "Mode", ProgressBarMode.Indeterminate);
            builder.AddAttribute(15, "Style", "margin-bottom: 20px");
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<RadzenDataGrid<DriveItem>>(16);
        builder.AddAttribute(17, "AllowSorting", true);
        builder.AddAttribute(18, "AllowFiltering", true);
        // The grid is given items ordered newest first by creation time as its starting order. The
        // user can re-sort this through AllowSorting.
        builder.AddAttribute(19, "Data", Recordings.OrderByDescending(a => a.CreatedDateTime));
        // The grid's parameters are set by name to localized strings, so its filter menu and
        // empty-state text follow the current culture.
        builder.AddMultipleAttributes(20, new Dictionary<string, object>
        {
            { "FilterText", Loc["Filter"].Value },
            { "ApplyFilterText", Loc["Apply"].Value },
            { "AndOperatorText", Loc["And"].Value },
            { "OrOperatorText", Loc["Or"].Value },
            { "ClearFilterText", Loc["Clear"].Value },
            { "EqualsText", Loc["EqualsStr"].Value },
            { "NotEqualsText", Loc["NotEquals"].Value },
            { "LessThanText", Loc["LessThan"].Value },
            { "LessThanOrEqualsText", Loc["LessThanOrEquals"].Value },
            { "GreaterThanText", Loc["GreaterThan"].Value },
            { "GreaterThanOrEqualsText", Loc["GreaterThanOrEquals"].Value },
            { "IsNotNullText", Loc["IsNotNull"].Value },
            { "IsNullText", Loc["IsNull"].Value },
            { "ContainsText", Loc["Contains"].Value },
            { "StartsWithText", Loc["StartsWith"].Value },
            { "DoesNotContainText", Loc["DoesNotContain"].Value },
            { "EndsWithText", Loc["EndsWith"].Value },
            { "EmptyText", Loc["NoRecords"].Value }
        });
        builder.AddAttribute(38, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<DriveItem>>(39);
        builder.AddAttribute(40, "Property", "Name");
        builder.AddAttribute(41, "Title", Loc["Name"].Value);
        // The name cell links to the item's web URL and opens in a new tab instead of downloading
        // through this app.
        builder.AddAttribute(42, "Template", (RenderFragment<DriveItem>)(item => cell =>
        {
            cell.OpenElement(43, "a");
            cell.AddAttribute(44, "href", item.WebUrl);
            cell.AddAttribute(45, "target", "_blank");
            cell.AddContent(46, item.Name);
            cell.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<DriveItem>>(48);
        builder.AddAttribute(49, "Property", "CreatedDateTime");
        builder.AddAttribute(50, "Title", Loc["Date"].Value);
        builder.AddAttribute(51, "Template", (RenderFragment<DriveItem>)(item => cell =>
        {
            // The timestamp is turned into a string, parsed again, and converted to local time. It
            // is then shown as the long date followed by the long time in the current culture's
            // format.
            var created = DateTime.Parse(item.CreatedDateTime.ToString()).ToLocalTime();
            cell.AddContent(52, created.ToLongDateString());
            cell.AddContent(53, " ");
            cell.AddContent(54, created.ToLongTimeString());
        }));
        builder.CloseComponent();
    }
}
