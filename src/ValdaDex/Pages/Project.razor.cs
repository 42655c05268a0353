/*
 * Shows one Planner plan as a board of bucket columns and lets the signed-in user add, edit, move
 * and delete its buckets and tasks through Microsoft Graph. On first load, users without an
 * authentication type are sent to the root; for everyone else, LoadData fills the shared tasks and
 * buckets lists and clears the loading flag that BuildRenderTree checks. Handlers wired up in
 * BuildRenderTree call Graph, usually reading the current item first so its etag can go in an
 * If-Match header. They then either patch the local lists or reload everything through LoadData
 * before a re-render. FilterCompleted, set from the menu, hides finished tasks at render time.
 */
using ValdaDex.Shared;
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Graph.Models;
using Radzen;
using Radzen.Blazor;
using Microsoft.Graph;

namespace ValdaDex.Pages
{
    /// <summary>
    /// The projectid segment of the URL binds to the parameter below and is used as the plan id in
    /// every Graph call made by LoadData.
    /// </summary>
    [Route("/project/{projectid}")]

    public class Project : ComponentBase
    {
        /// <summary>
        /// Holds every task of the plan once LoadData has paged through Graph; AddTask and OnDrop
        /// add or replace entries in place, and the render reads it directly.
        /// </summary>
        private List<PlannerTask> tasks = new List<PlannerTask>();
        /// <summary>
        /// Every bucket of the plan. The render and the move handlers re-sort it ascending by
        /// OrderHint, so the descending order LoadData leaves is not what the board displays.
        /// </summary>
        private List<PlannerBucket> buckets = new List<PlannerBucket>();
        [Parameter] public string projectid { get; set; }
        /// <summary>
        /// The plan as read from Graph, with its Buckets and Tasks replaced by the full paged
        /// lists; it stays null until LoadData reaches it.
        /// </summary>
        private PlannerPlan thisPlan;
        /// <summary>
        /// Taken from the populated user and used only to build the external board link in the
        /// header.
        /// </summary>
        private string domain { get; set; }
        /// <summary>
        /// Starts true, so renders before LoadData finishes show only the progress bar and never
        /// touch thisPlan while it is still null.
        /// </summary>
        private bool loading = true;

        [Inject]
        private AuthenticationStateProvider _authState { get; set; }
        [Inject]
        private NavigationManager _navman { get; set; }
        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Inject]
        private NotificationService _notifyservice { get; set; }
        [Inject]
        private ZenleRenUser thisUser { get; set; }
        [Inject]
        private DialogService dialogService { get; set; }
        [Inject]
        private GraphServiceClient _graph { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var authState = await _authState.GetAuthenticationStateAsync();
            // An identity with no authentication type counts as not signed in: the page navigates
            // to the root and skips loading, so loading stays true and only the progress bar
            // renders.
            if (string.IsNullOrEmpty(authState.User.Identity.AuthenticationType))
            {
                _navman.NavigateTo("/", replace: false, forceLoad: false);
                return;
            }
            await LoadData();
        }

        /// <summary>
        /// Rebuilds all board state from Graph: the user, the plan, then every page of tasks and
        /// buckets, and finally clears loading. AddBucket, DeleteBucket and the move handlers call
        /// it after their changes.
        /// </summary>
        private async Task LoadData()
        {
            // Fresh lists are made before paging, so a reload after an edit does not append
            // duplicates to the previous contents.
            tasks = new List<PlannerTask>();
            buckets = new List<PlannerBucket>();
            // The user must be populated before its domain is read on the next line.
            await thisUser.PopulateAsync(_graph);
            domain = thisUser.domain;
            thisPlan = await _graph.Planner.Plans[projectid].GetAsync();
            // These calls return only the first page of each collection; the page iterators below
            // follow the next links for the rest.
            var mytasks = await _graph.Planner.Plans[projectid].Tasks.GetAsync();
            var mybuckets = await _graph.Planner.Plans[projectid].Buckets.GetAsync();
            // The callback returns true to keep iterating, so every task on every page is added.
            var tasksPageIterator = PageIterator<PlannerTask, PlannerTaskCollectionResponse>.CreatePageIterator(_graph, mytasks, (t) =>
            {
                tasks.Add(t);

                return true;
            });
            await tasksPageIterator.IterateAsync();
            // Sorted by OrderHint using ordinary string comparison, highest first.
            tasks = tasks.OrderByDescending(a => a.OrderHint).ToList();
            var buckPageIterator = PageIterator<PlannerBucket, PlannerBucketCollectionResponse>.CreatePageIterator(_graph, mybuckets, (b) =>
            {
                buckets.Add(b);
                return true;
            });
            await buckPageIterator.IterateAsync();
            buckets = buckets.OrderByDescending(a => a.OrderHint).ToList();
            // Replacing the plan's own collections lets BuildRenderTree test each task's BucketId
            // against thisPlan.Buckets.
            thisPlan.Buckets = buckets;
            thisPlan.Tasks = tasks;

            // Reached only when every request above succeeded; an exception leaves loading true
            // and the progress bar showing.
            loading = false;
        }
        /// <summary>
        /// Runs as async void from the button callback, so exceptions thrown outside the try block
        /// are not seen by the caller. A null or empty dialog result, as from a cancelled dialog,
        /// sends no request.
        /// </summary>
        private async void AddBucket()
        {
            string result = await dialogService.OpenAsync<AddBucketPage>(Loc["AddBucket"], new Dictionary<string, object>());

            if (!string.IsNullOrEmpty(result))
            {
                try
                {
                    // The new bucket's order hint is a space and '!' with nothing on either side
                    // of the space, the same previous-space-next-'!' shape that MoveLeft and
                    // MoveRight build.
                    var newBucket = new PlannerBucket
                    {
                        Name = result,
                        PlanId = thisPlan.Id,
                        OrderHint = " !"
                    };
                    await _graph.Planner.Buckets.PostAsync(newBucket);
                    // The plan is read again here, and LoadData below reads it once more along
                    // with both lists.
                    thisPlan = await _graph.Planner.Plans[thisPlan.Id].GetAsync();
                    _notifyservice.Notify(NotificationSeverity.Success, Loc["SuccessfullyAddedBucket"], "", 3000);
                    await LoadData();
                    StateHasChanged();
                }
                catch
                {
                    // A failure in the post, the reload or the success notice all land here with
                    // one generic message; the exception detail is not shown.
                    _notifyservice.Notify(NotificationSeverity.Error, Loc["AddBucketFail"], "", 3000);
                }
            }
        }

        /// <summary>
        /// The dialog edits a fresh task, and a null result means it was cancelled. BucketId and
        /// PlanId are set after the dialog closes, so whatever the dialog put in them is
        /// overwritten.
        /// </summary>
        private async void AddTask(string bucketId)
        {
            PlannerTask model = new();
            PlannerTask thisTask = await dialogService.OpenAsync<AddTaskPage>(Loc["AddActionItem"],
                        new Dictionary<string, object>() { { "model", model } });

            if (thisTask != null)
            {
                thisTask.BucketId = bucketId;
                thisTask.PlanId = thisPlan.Id;

                // Graph's returned task, which carries the server id, is appended so it shows
                // without a full reload.
                var createdTask = await _graph.Planner.Tasks.PostAsync(thisTask);
                tasks.Add(createdTask);
                StateHasChanged();
            }

        }
        /// <summary>
        /// data is the task id that Draggable carries from RenderTaskRow, and bucketId comes from
        /// the DropTarget the task was dropped on. First throws if no loaded task has that id.
        /// </summary>
        private async void OnDrop(string data, string bucketId)
        {
            var thistask = tasks.Where(a => a.Id == data).First();
            // The patch body holds only BucketId, so no other field of the task changes.
            var updatetask = new PlannerTask
            {
                BucketId = bucketId
            };
            // The current copy is read only for its etag. With If-Match, the server applies the
            // patch only while that etag still matches.
            var current = await _graph.Planner.Tasks[thistask.Id].GetAsync();
            await _graph.Planner.Tasks[thistask.Id].PatchAsync(updatetask, c => c.Headers.Add("If-Match", current.AdditionalData["@odata.etag"].ToString()));
            var index = tasks.IndexOf(tasks.Find(p => p.Id == data));
            // The task is read again after the patch so the local copy carries the new bucket and
            // etag. It replaces the old entry at the same index, which keeps the list order.
            var updThistask = await _graph.Planner.Tasks[thistask.Id].GetAsync();
            tasks[index] = updThistask;
            StateHasChanged();

        }

        /// <summary>
        /// The existing task object is passed as the dialog's model, and the result is handled as
        /// dynamic. Title and DueDateTime are therefore resolved at run time, and a result lacking
        /// them throws.
        /// </summary>
        private async void EditTask(PlannerTask task)
        {
            dynamic thisTask = await dialogService.OpenAsync<AddTaskPage>(Loc["EditActionItem"], new Dictionary<string, object>() { { "model", task } });

            if (thisTask != null)
            {
                // An empty title ends the edit without sending anything or showing a message.
                if (!String.IsNullOrEmpty(thisTask.Title))
                {
                    PlannerTask editTask = new PlannerTask();
                    editTask.Title = thisTask.Title;
                    // .DateTime drops the offset and yields an unspecified kind, which ToLocalTime
                    // treats as UTC. With a local offset of +10, 09:00 +00:00 becomes 19:00
                    // +10:00, the same instant, but 09:00 +10:00 also becomes 19:00 +10:00.
                    editTask.DueDateTime = ((DateTimeOffset?)thisTask.DueDateTime)?.DateTime.ToLocalTime();
                    var current = await _graph.Planner.Tasks[task.Id].GetAsync();
                    await _graph.Planner.Tasks[task.Id].PatchAsync(editTask, c => c.Headers.Add("If-Match", current.AdditionalData["@odata.etag"].ToString()));
                    // The local task takes the dialog's values, including the unconverted due
                    // date, instead of being read back from Graph.
                    task.Title = thisTask.Title;
                    task.DueDateTime = thisTask.DueDateTime;
                    StateHasChanged();
                }
            }

        }

        /// <summary>
        /// The values match the two menu items built in BuildRenderTree, and any other value is
        /// ignored. No StateHasChanged is needed because the EventCallback created with this
        /// re-renders after the handler returns.
        /// </summary>
        private void MenuHandler(MenuItemEventArgs e)
        {
            switch (e.Value)
            {
                case "filter-all":
                    FilterCompleted = false;
                    break;
                case "filter-active":
                    FilterCompleted = true;
                    break;
            }
        }
        /// <summary>
        /// Returns Task rather than void, so the EventCallback waits for all deletions and the
        /// reload before its automatic re-render.
        /// </summary>
        private async Task DeleteBucket(PlannerBucket b)
        {
            bool? result;
            // A plan with exactly one bucket gets a different warning text; the steps after
            // confirmation are the same in both cases.
            if (buckets != null && buckets.Count == 1)
            {
                result = await dialogService.Confirm(Loc["DeleteBucketWarning"], $"{Loc["DeleteBucket"]} {b.Name}", new ConfirmOptions() { OkButtonText = Loc["Yes"], CancelButtonText = Loc["No"] });
            }
            else
            {
                result = await dialogService.Confirm(Loc["DeleteBucketTasks"], $"{Loc["DeleteBucket"]} {b.Name}", new ConfirmOptions() { OkButtonText = Loc["Yes"], CancelButtonText = Loc["No"] });
            }
            Console.WriteLine($"This plan has {buckets.Count} buckets");
            // With no buckets loaded, nothing is deleted even if the user confirmed.
            if (buckets != null && buckets.Count >= 1)
            {
                // A null result, as when the dialog is closed without choosing, counts as No.
                if (result.HasValue && result.Value)
                {
                    // The bucket's tasks are deleted one by one before the bucket itself. Each
                    // failure is reported, and the loop goes on to the next task.
                    foreach (var thistask in tasks)
                    {
                        if (thistask.BucketId == b.Id)
                        {
                            try
                            {
                                var taskExists = await _graph.Planner.Tasks[thistask.Id].GetAsync();
                                if (taskExists != null)
                                {
                                    await _graph.Planner.Tasks[thistask.Id].DeleteAsync(c => c.Headers.Add("If-Match", taskExists.AdditionalData["@odata.etag"].ToString()));
                                }
                            }
                            catch (Exception ex)
                            {
                                _notifyservice.Notify(NotificationSeverity.Error, Loc["ErrorOccurred"], ex.Message, 3000);
                            }

                        }
                    }
                    try
                    {
                        // The bucket is read for its etag, and the delete is sent with it in
                        // If-Match; a failure is reported but the reload below still runs.
                        var bucketExists = await _graph.Planner.Buckets[b.Id].GetAsync();
                        await _graph.Planner.Buckets[b.Id].DeleteAsync(c => c.Headers.Add("If-Match", bucketExists.AdditionalData["@odata.etag"].ToString()));
                    }
                    catch (Exception ex)
                    {
                        _notifyservice.Notify(NotificationSeverity.Error, Loc["ErrorOccurred"], ex.Message, 3000);
                    }
                    // loading is set and rendered first so the progress bar covers the board while
                    // LoadData refetches; LoadData clears it again.
                    loading = true;
                    StateHasChanged();
                    await LoadData();
                    StateHasChanged();
                }
            }
        }
        /// <summary>
        /// Moves a bucket one place right by giving it a new OrderHint built from its right-hand
        /// neighbours in ascending order. The bucket must be an object in buckets because IndexOf
        /// matches by reference, and it must not be last, which the render guarantees by hiding the
        /// arrow.
        /// </summary>
        private async void MoveRight(PlannerBucket bucket)
        {
            List<PlannerBucket> bucketsOrdered = buckets.OrderBy(a => a.OrderHint).ToList();
            int indexOfBucket = bucketsOrdered.IndexOf(bucket);
            string OrderHint;
            // With four buckets A, B, C, D and B at index 1, 1 < 2 holds and the hint becomes C's
            // hint, a space, D's hint, then '!', which places B between C and D.
            if (indexOfBucket < bucketsOrdered.Count - 2)
            {
                OrderHint = bucketsOrdered[indexOfBucket + 1].OrderHint + " " + bucketsOrdered[indexOfBucket + 2].OrderHint + "!";
            }
            else
            {
                // Used when only one bucket lies to the right, for example C at index 2 of four;
                // the hint is D's hint followed by " ! !".
                OrderHint = bucketsOrdered[indexOfBucket + 1].OrderHint + " ! !";
            }
            // The fresh copy provides the etag for If-Match, and its Id is used for the patch.
            var currentBucket = await _graph.Planner.Buckets[bucket.Id].GetAsync();
            var updateBucket = new PlannerBucket
            {
                OrderHint = OrderHint
            };
            await _graph.Planner.Buckets[currentBucket.Id].PatchAsync(updateBucket, c => c.Headers.Add("If-Match", currentBucket.AdditionalData["@odata.etag"].ToString()));
            // The reload brings back the hint as stored by Graph, so the next render sorts the
            // bucket into its new place.
            await LoadData();
            StateHasChanged();

        }
        /// <summary>
        /// Moves a bucket one place left, mirroring MoveRight with the left-hand neighbours. Index
        /// 0 would read index -1, but the render hides the left arrow on the first bucket.
        /// </summary>
        private async void MoveLeft(PlannerBucket bucket)
        {
            List<PlannerBucket> bucketsOrdered = buckets.OrderBy(a => a.OrderHint).ToList();
            int indexOfBucket = bucketsOrdered.IndexOf(bucket);
            string OrderHint;
            // Only index 1 reaches this branch. The hint is a space, the first bucket's hint, then
            // '!', with nothing before the space, which places it ahead of the first bucket.
            if (indexOfBucket < 2)
            {
                OrderHint = " " + bucketsOrdered[indexOfBucket - 1].OrderHint + "!";
            }
            else
            {
                // For D at index 3 of A, B, C, D, the hint is B's hint, a space, C's hint, then
                // '!', which places D between B and C.
                OrderHint = bucketsOrdered[indexOfBucket - 2].OrderHint + " " + bucketsOrdered[indexOfBucket - 1].OrderHint + "!";
            }
            var currentBucket = await _graph.Planner.Buckets[bucket.Id].GetAsync();
            var updateBucket = new PlannerBucket
            {
                OrderHint = OrderHint
            };
            await _graph.Planner.Buckets[currentBucket.Id].PatchAsync(updateBucket, c => c.Headers.Add("If-Match", currentBucket.AdditionalData["@odata.etag"].ToString()));
            await LoadData();
            StateHasChanged();

        }
        /// <summary>
        /// True hides tasks whose PercentComplete is 100; false, the default, shows all. Only
        /// MenuHandler changes it.
        /// </summary>
        private bool FilterCompleted = false;

        /// <summary>
        /// Sequence numbers are fixed literals tied to each source location, and loops reuse the
        /// same number for every item. The Blazor diff relies on this, so a new element needs its
        /// own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While loading, only a card with an indeterminate progress bar is rendered; the
            // return keeps the code below from reading thisPlan.
            if (loading)
            {
                builder.OpenComponent<RadzenCard>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<RadzenProgressBar>(2);
                    card.AddAttribute(3, "Value", 100d);
                    card.AddAttribute(4, "ShowValue", false);
                    card.AddAttribute(5, "Mode", ProgressBarMode.Indeterminate);
                    card.AddAttribute(6, "Style", "margin-bottom: 20px");
                    card.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<RadzenMenu>(7);
            // Menu clicks pass the chosen item's Value to MenuHandler.
            builder.AddAttribute(8, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, args => MenuHandler(args)));
            builder.AddAttribute(9, "Responsive", true);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<RadzenMenuItem>(11);
                menu.AddAttribute(12, "Text", (string)Loc["Filter"]);
                menu.AddAttribute(13, "Icon", "filter_list");
                menu.AddAttribute(14, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<RadzenMenuItem>(15);
                    items.AddAttribute(16, "Text", (string)Loc["ActiveOnly"]);
                    // "filter-active" sets FilterCompleted to true, which hides completed tasks.
                    items.AddAttribute(17, "Value", "filter-active");
                    items.AddAttribute(18, "Icon", "radio_button_unchecked");
                    items.CloseComponent();
                    items.OpenComponent<RadzenMenuItem>(19);
                    items.AddAttribute(20, "Text", (string)Loc["AllTasks"]);
                    items.AddAttribute(21, "Value", "filter-all");
                    items.AddAttribute(22, "Icon", "check_circle_outline");
                    items.CloseComponent();
                }));
                menu.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "row");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "col-6 text-truncate");
            builder.OpenElement(27, "h3");
            builder.OpenElement(28, "a");
            // The external board link is built from the user's domain and the plan id.
            builder.AddAttribute(29, "href", "https://tasks.office.com/" + domain + "/en-AU/Home/Planner/#/plantaskboard?planId=" + thisPlan.Id);
            builder.AddAttribute(30, "target", "_blank");
            builder.AddContent(31, (string)Loc["Project"]);
            builder.AddContent(32, " - ");
            builder.AddContent(33, thisPlan.Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-6");
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "style", "float:right");
            builder.AddContent(38, (string)Loc["Created"]);
            builder.AddContent(39, ": ");
            // CreatedDateTime is turned into text and parsed back into a DateTime, both with the
            // current culture, then converted to local time and shown as a long date.
            builder.AddContent(40, DateTime.Parse(thisPlan.CreatedDateTime.ToString()).ToLocalTime().ToLongDateString());
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(41, "p");
            builder.AddContent(42, thisPlan.Details);
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "row");
            builder.AddAttribute(45, "style", "margin-bottom:16px;display:flex;flex-wrap:nowrap;overflow-x:auto;");

            // The extra column appears only when at least one task's BucketId matches none of the
            // loaded buckets, so tasks are never hidden for lack of a bucket.
            if (thisPlan.Buckets != null && thisPlan.Tasks.Where(a => !thisPlan.Buckets.Any(p2 => p2.Id == a.BucketId)).Count() > 0)
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "col");
                builder.OpenComponent<RadzenCard>(48);
                builder.AddAttribute(49, "style", "margin-bottom:16px;min-width:150px;");
                builder.AddAttribute(50, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(51, "div");
                    card.AddAttribute(52, "class", "row");
                    card.OpenElement(53, "div");
                    card.AddAttribute(54, "class", "col");
                    card.AddAttribute(55, "style", "align-items:center");
                    card.OpenElement(56, "div");
                    card.AddAttribute(57, "class", "row");
                    card.OpenElement(58, "div");
                    card.AddAttribute(59, "class", "col-12");
                    card.OpenElement(60, "h4");
                    card.AddContent(61, (string)Loc["No Bucket"]);
                    card.CloseElement();
                    card.CloseElement();
                    card.CloseElement();
                    card.CloseElement();
                    card.CloseElement();

                    if (thisPlan.Buckets == null)
                    {
                        foreach (var task in tasks)
                        {
                            if (task.PercentComplete != 100 || !FilterCompleted)
                            {
                                RenderTaskRow(card, 62, task, true);
                            }
                        }
                    }
                    else
                    {
                        // Lists the same orphaned tasks that the condition above counted.
                        foreach (var task in tasks.Where(a => !thisPlan.Buckets.Any(p2 => p2.Id == a.BucketId)))
                        {
                            // A task is skipped only when it is 100 percent complete and
                            // FilterCompleted is on; a task at 50 shows in both modes.
                            if (task.PercentComplete != 100 || !FilterCompleted)
                            {
                                RenderTaskRow(card, 63, task, false);
                            }
                        }
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Columns are drawn in ascending OrderHint order, and each is wrapped in a DropTarget
            // so tasks can be dragged between buckets.
            foreach (var bucket in buckets.OrderBy(a => a.OrderHint))
            {
                builder.OpenComponent<DropTarget<string>>(64);
                // The lambda captures this iteration's bucket, so a drop sends that column's id to
                // OnDrop.
                builder.AddAttribute(65, "Drop", new System.Action<string>(args => OnDrop(args, bucket.Id)));
                builder.AddAttribute(66, "ChildContent", (RenderFragment)(target =>
                {
                    target.OpenElement(67, "div");
                    target.AddAttribute(68, "class", "col");
                    target.OpenComponent<RadzenCard>(69);
                    target.AddAttribute(70, "style", "margin-bottom:16px;");
                    target.AddAttribute(71, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenElement(72, "div");
                        card.AddAttribute(73, "class", "row");
                        card.OpenElement(74, "div");
                        card.AddAttribute(75, "class", "col");
                        card.AddAttribute(76, "style", "align-items:center");
                        card.OpenElement(77, "div");
                        card.AddAttribute(78, "class", "row");
                        card.OpenElement(79, "div");
                        card.AddAttribute(80, "class", "col-12");
                        // The first bucket gets no left arrow, which keeps MoveLeft from reading
                        // index -1.
                        if (buckets.OrderBy(a => a.OrderHint).First() != bucket)
                        {
                            card.OpenComponent<RadzenIcon>(81);
                            card.AddAttribute(82, "Icon", "arrow_back");
                            card.AddAttribute(83, "style", "float:left;cursor:pointer;");
                            card.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => MoveLeft(bucket)));
                            card.CloseComponent();
                        }
                        card.OpenComponent<RadzenIcon>(85);
                        card.AddAttribute(86, "Icon", "add");
                        card.AddAttribute(87, "style", "float:left; cursor:pointer;");
                        card.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddTask(bucket.Id)));
                        card.CloseComponent();
                        // The last bucket gets no right arrow, which keeps MoveRight from reading
                        // past the end of the list.
                        if (buckets.OrderBy(a => a.OrderHint).Last() != bucket)
                        {
                            card.OpenComponent<RadzenIcon>(89);
                            card.AddAttribute(90, "Icon", "arrow_forward");
                            card.AddAttribute(91, "style", "float:right; cursor:pointer;");
                            card.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => MoveRight(bucket)));
                            card.CloseComponent();
                        }
                        card.OpenComponent<RadzenIcon>(93);
                        card.AddAttribute(94, "Icon", "delete");
                        card.AddAttribute(95, "style", "float:right; cursor:pointer;");
                        // DeleteBucket returns a Task, so this callback awaits it.
                        card.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteBucket(bucket)));
                        card.CloseComponent();
                        card.CloseElement();
                        card.CloseElement();
                        card.OpenElement(97, "div");
                        card.AddAttribute(98, "class", "row");
                        card.AddAttribute(99, "style", "align-items:center");
                        card.OpenElement(100, "div");
                        card.AddAttribute(101, "class", "col-12");
                        card.OpenElement(102, "h4");
                        card.AddContent(103, bucket.Name);
                        card.CloseElement();
                        card.CloseElement();
                        card.CloseElement();
                        card.CloseElement();
                        card.CloseElement();

                        // Tasks are matched to the column by BucketId; finished ones are filtered
                        // with the same rule as the orphan column.
                        foreach (var task in tasks.Where(a => a.BucketId == bucket.Id))
                        {
                            if (task.PercentComplete != 100 || !FilterCompleted)
                            {
                                RenderTaskRow(card, 104, task, false);
                            }
                        }
                    }));
                    target.CloseComponent();
                    target.CloseElement();
                }));
                builder.CloseComponent();
            }

            // The trailing card holds the button that starts AddBucket.
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "col");
            builder.OpenComponent<RadzenCard>(107);
            builder.AddAttribute(108, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenButton>(109);
                card.AddAttribute(110, "Text", (string)Loc["AddNewBucket"]);
                card.AddAttribute(111, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddBucket));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // Closes the horizontal row opened for the bucket columns.
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one task as a draggable card. OpenRegion gives the row its own sequence-number
        /// space, so the numbers 0 to 18 inside do not clash with the caller's, and the same helper
        /// serves both the orphan and the bucket columns.
        /// </summary>
        private void RenderTaskRow(RenderTreeBuilder builder, int sequence, PlannerTask task, bool pointerCursor)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col col-md-12 p-1 text-truncate");
            builder.OpenComponent<Draggable<string>>(4);
            // The task id is the drag payload that OnDrop receives as data.
            builder.AddAttribute(5, "Data", task.Id);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(drag =>
            {
                drag.OpenComponent<RadzenCard>(7);
                // Double-clicking the card opens the edit dialog for this task.
                drag.AddAttribute(8, "ondblclick", new System.Action(() => EditTask(task)));
                drag.AddAttribute(9, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(10, "span");
                    // pointerCursor adds a pointer cursor style; callers pass true only from the
                    // orphan-column branch taken when the plan has no bucket list.
                    if (pointerCursor)
                    {
                        card.AddAttribute(11, "style", "cursor:pointer;");
                    }
                    // Completed tasks show a checked radio and a struck-through title. The radios
                    // are static markup with no handler, so clicking them does not change the
                    // task.
                    if (task.PercentComplete == 100)
                    {
                        card.AddMarkupContent(12, "<input type=\"radio\" checked>\n");
                        card.OpenComponent<RadzenLabel>(13);
                        card.AddAttribute(14, "Text", task.Title);
                        card.AddAttribute(15, "style", "text-decoration: line-through;");
                        card.CloseComponent();
                    }
                    else
                    {
                        card.AddMarkupContent(16, "<input type=\"radio\">\n");
                        card.OpenComponent<RadzenLabel>(17);
                        card.AddAttribute(18, "Text", task.Title);
                        card.CloseComponent();
                    }
                    card.CloseElement();
                }));
                drag.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

    }
}
