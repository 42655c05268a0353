/*
 * Lists the signed-in user's Planner plans from Microsoft Graph on the /projects page, with
 * filtering, sorting and paging done in memory. Initialization sends anonymous users home,
 * collects every plan across all Graph result pages into allProjects, then shows the first page.
 * LoadData rebuilds the visible rows in myProjects from allProjects on each call, and AddProject
 * appends the plan returned by a dialog to allProjects. Selecting a row opens that plan's page by
 * its id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Microsoft.Graph.Groups;
using Microsoft.Graph.Models;
using ZenleRen.Components.Projects;
using ZenleRen365.Shared;
using Radzen;
using Radzen.Blazor;
using System.Linq;
using System.Linq.Dynamic.Core;


namespace ValdaDex.Pages
{
    [Route("/projects")]
    public partial class Projects
    {
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject] private AuthenticationStateProvider _authState { get; set; }

        [Inject] NavigationManager _navman { get; set; }

        [Inject] private DialogService dialogService { get; set; }

        [Inject] private GraphServiceClient _graph { get; set; }

        /// <summary>
        /// Number of rows left after filtering but before paging, used by the grid's pager.
        /// </summary>
        private int count;

        private IEnumerable<PlannerPlan> myProjects { get; set; }

        private IEnumerable<PlannerPlan> allProjects { get; set; }

        private bool ready { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var authState = await _authState.GetAuthenticationStateAsync();
            // An empty authentication type marks an anonymous user, who is sent to the root page
            // before any plans are loaded.
            if (string.IsNullOrEmpty(authState.User.Identity.AuthenticationType))
            {
                _navman.NavigateTo("/", forceLoad: false);
                return;
            }

            List<PlannerPlan> plans = new List<PlannerPlan>();
            
                var requestResult = await _graph.Me.Planner.Plans.GetAsync();
                // The iterator follows next-page links, so plans ends up holding every plan and
                // not only the first response; returning true keeps it going.
                var pageIterator = PageIterator<PlannerPlan, PlannerPlanCollectionResponse>
                        .CreatePageIterator(_graph, requestResult, (m) =>
                        {
                            plans.Add(m);
                            return true;
                        });
                await pageIterator.IterateAsync();

            myProjects = allProjects = plans;
            // Shows the first 25 plans, unfiltered and unsorted.
            LoadData(new LoadDataArgs() { Skip = 0, Top = 25 });
            ready = true;
        }

        async Task AddProject()
        {
            var groups = await _graph.Groups.GetAsync();
            List<PlannerPlan> projects = new List<PlannerPlan>();
            PlannerPlan result = await dialogService.OpenAsync<AddProjectPage>(Loc["CreateNewProject"], new Dictionary<string, object>(), null);

            if(result != null)
            {
                ready = false;
                // Copies into a new list so both properties get a fresh reference that includes
                // the new plan.
                projects = allProjects.ToList();
                projects.Add(result);
                myProjects = allProjects = projects;
                ready = true;
            }
            else
            {
                ready = true;
            }

          StateHasChanged();
        }

        void SelectRow(PlannerPlan args)
        {
            _navman.NavigateTo("/Project/" + args.Id);
        }

        void LoadData(LoadDataArgs args)
        {
            Console.WriteLine(args.Filter);
            // Starts from the full set on each call, so a new filter or sort never works on the
            // result of an earlier one.
            myProjects = allProjects;
            var query = myProjects.AsQueryable();

            // Filter the data
            if (!string.IsNullOrEmpty(args.Filter))
            {
                Query searchquery = new Query();
                searchquery.Filter = $"{args.Filter}";
                // Filter and OrderBy are Dynamic LINQ expression strings supplied by the grid.
                myProjects = query.Where(searchquery.Filter);
            }

            // Sort the data
            query = myProjects.AsQueryable();
            if (!string.IsNullOrEmpty(args.OrderBy))
            {
                Query sortQuery = new Query();
                sortQuery.OrderBy = $"{args.OrderBy}";
                myProjects = query.OrderBy(sortQuery.OrderBy);
            }

            // Paging
            query = myProjects.AsQueryable();
            // Skip and Top must have values. With 60 matches, Skip 25 and Top 25 show items 26 to
            // 50, while count below stays 60 because query still holds the unpaged rows.
            myProjects = query.Skip(args.Skip.Value).Take(args.Top.Value).ToList();


            // Count
            count = query.Count();
        }
    }
}
