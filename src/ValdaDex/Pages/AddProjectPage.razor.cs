/*
 * Lists every group the Graph client returns, following paging, and sets ready only once all pages
 * are read. On submit it creates a Planner plan and closes the dialog with it.
 */
using Radzen;
using Microsoft.AspNetCore.Components;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Group = Microsoft.Graph.Models.Group;

namespace ValdaDex.Pages;

public partial class AddProjectPage
{
    [Inject]
    private DialogService DialogService { get; set; }

    [Inject]
    private GraphServiceClient _graph { get; set; }
    private Group? model = new Group();
    public List<Group>? groups { get; set; }

    private bool ready {get; set;}

    public string? GroupId {get; set;}

    protected async override Task OnInitializedAsync()
    {
        var groupsPage = await _graph.Groups.GetAsync();
        groups = new List<Group>();
        // The iterator follows next-page links from the first response; the callback returning
        // true keeps iteration going.
        var pageIterator = PageIterator<Group, GroupCollectionResponse>
            .CreatePageIterator(
                _graph,
                groupsPage,
                (g) =>
                {
                    groups.Add(g);
                    return true;
                });

        await pageIterator.IterateAsync();

        ready = true;
    }

    protected override void OnParametersSet()
    {
    }

    private async void OnSubmit(Group model)
    {
        // The owner comes from GroupId; only the submitted model's DisplayName is used, as the
        // title.
        var plan = new PlannerPlan
        {
            Owner = GroupId,
            Title = model.DisplayName
        };

        var created = await _graph.Planner.Plans.PostAsync(plan);

        // The created plan is handed back as the dialog's result.
        DialogService.Close(created);
    }
}
