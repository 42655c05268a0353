/*
 * Dialog for choosing which of the user's action items belong to the running meeting, and for
 * creating new ones. Items load once through the shared service. Membership is read and changed by
 * id on runningMeeting.ActionItems. A created item joins the local list and, if the setting is on,
 * the meeting.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph.Models;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components.ActionItems
{
    public partial class ActionItemsPicker
    {
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private ZenleRenActionItems _actionitems { get; set; }
        [Inject] private AppConfiguration _config { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private List<ZenleRenTask> items;
        private string newTitle;
        /// <summary>
        /// The due date defaults to midnight a week from today; opened on the 3rd, it is the 10th.
        /// </summary>
        private DateTime newDue = DateTime.Today.AddDays(7);
        private bool changed;

        protected override async Task OnInitializedAsync()
        {
            await _actionitems.LoadItemsAsync(_graph);
            items = _actionitems.ActionItems;
        }

        /// <summary>
        /// Matching is by id because the meeting's items and the freshly loaded ones are different
        /// objects.
        /// </summary>
        private bool InMeeting(ZenleRenTask item) => runningMeeting.ActionItems.Any(a => a.id == item.id);

        private void Toggle(ZenleRenTask item, bool on)
        {
            // Removing first means switching on twice adds only one copy, and switching off clears
            // every entry with that id.
            runningMeeting.ActionItems.RemoveAll(a => a.id == item.id);
            if (on)
            {
                runningMeeting.ActionItems.Add(item);
            }
            changed = true;
        }

        /// <summary>Creates the action item in the user's default To Do list; it joins the meeting when the settings say so</summary>
        private async Task CreateActionItem()
        {
            var lists = (await _graph.Me.Todo.Lists.GetAsync()).Value;
            // If no list is the default, the first list is used; First throws when the user has no
            // lists at all.
            var list = lists.FirstOrDefault(l => l.WellknownListName == WellknownListName.DefaultList) ?? lists.First();
            var created = await _graph.Me.Todo.Lists[list.Id].Tasks.PostAsync(new TodoTask
            {
                Title = newTitle,
                DueDateTime = new DateTimeTimeZone { DateTime = newDue.ToUniversalTime().ToString("o"), TimeZone = "UTC" }
            });
            var item = new ZenleRenTask(created);
            items.Add(item);
            if (_config.AddActionItemsToMeetingAutomatically)
            {
                Toggle(item, true);
            }
            // Only the title is cleared; the due date stays for the next item.
            newTitle = "";
        }
    }
}
