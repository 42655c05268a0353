using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ZenleRen365.Shared
{
    /// <summary>An action item: one of the user's Microsoft To Do tasks</summary>
    public class ZenleRenTask
    {
        public string id { get; set; }
        public string title { get; set; }
        public string body { get; set; }
        public DateTime? bodyLastModifiedDateTime { get; set; }
        public DateTime? completedDateTime { get; set; }
        public bool Completed { get; set; }
        public DateTime? createdDateTime { get; set; }
        public DateTime dueDateTime { get; set; }
        public DateTime? lastModifiedDateTime { get; set; }
        public string taskStatus { get; set; }

        public ZenleRenTask()
        {
        }

        public ZenleRenTask(TodoTask task)
        {
            id = task.Id;
            title = task.Title;
            body = task.Body?.Content;
            // Converts the offset value to the machine's local time; null stays null.
            bodyLastModifiedDateTime = task.BodyLastModifiedDateTime?.LocalDateTime;
            // The completed time comes as a string without an offset, and the result has Kind
            // Unspecified.
            completedDateTime = task.CompletedDateTime == null ? null : DateTime.Parse(task.CompletedDateTime.DateTime);
            Completed = task.Status == Microsoft.Graph.Models.TaskStatus.Completed;
            createdDateTime = task.CreatedDateTime?.LocalDateTime;
            // A missing due date becomes DateTime.MinValue because the field is not nullable.
            // Otherwise the string is marked as UTC without any conversion, so a due time of
            // midnight stays midnight with Kind Utc.
            dueDateTime = task.DueDateTime == null ? DateTime.MinValue : DateTime.SpecifyKind(DateTime.Parse(task.DueDateTime.DateTime), DateTimeKind.Utc);
            lastModifiedDateTime = task.LastModifiedDateTime?.LocalDateTime;
            // Gives the enum member's name, such as "Completed", or null when Graph sends no
            // status.
            taskStatus = task.Status?.ToString();
        }
    }

    /// <summary>The user's action items, read from all of the user's To Do lists</summary>
    public class ZenleRenActionItems
    {
        public List<ZenleRenTask> ActionItems { get; set; } = new List<ZenleRenTask>();

        public async Task LoadItemsAsync(GraphServiceClient graph)
        {
            var items = new List<ZenleRenTask>();
            var lists = await graph.Me.Todo.Lists.GetAsync();
            foreach (var list in lists.Value)
            {
                var page = await graph.Me.Todo.Lists[list.Id].Tasks.GetAsync();
                // The iterator follows each next-page link, and returning true from the callback
                // asks it to go on to the next task.
                var iterator = PageIterator<TodoTask, TodoTaskCollectionResponse>.CreatePageIterator(graph, page, t =>
                {
                    items.Add(new ZenleRenTask(t));
                    return true;
                });
                await iterator.IterateAsync();
            }
            // The property is replaced only after every list has been read, so a failed call
            // leaves the earlier items in place.
            ActionItems = items;
        }
    }

    /// <summary>The signed-in user's profile</summary>
    public class ZenleRenUser
    {
        public User Profile { get; set; }

        /// <summary>The user's domain: the part of the principal name after '@'</summary>
        public string domain { get; set; }

        public async Task PopulateAsync(GraphServiceClient graph)
        {
            Profile = await graph.Me.GetAsync();
            // A null principal name leaves domain null, and a name with no '@' gives the whole
            // name.
            domain = Profile.UserPrincipalName?.Split('@').Last();
        }
    }
}
