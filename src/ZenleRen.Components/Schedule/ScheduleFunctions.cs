using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ZenleRen.Components.Schedule
{
    public class ScheduleFunctions
    {
        /// <summary>The user's events from now to seven days on, by start</summary>
        public async Task<List<Event>> GetNextWeeksEvents(GraphServiceClient graph)
        {
            return await GetEventsAsync(graph, DateTime.UtcNow, DateTime.UtcNow.AddDays(7));
        }

        /// <summary>The user's events that overlap the window, by start</summary>
        public static async Task<List<Event>> GetEventsAsync(GraphServiceClient graph, DateTime start, DateTime end)
        {
            var events = new List<Event>();
            var page = await graph.Me.CalendarView.GetAsync(config =>
            {
                config.QueryParameters.StartDateTime = start.ToUniversalTime().ToString("o");
                config.QueryParameters.EndDateTime = end.ToUniversalTime().ToString("o");
            });
            var iterator = PageIterator<Event, EventCollectionResponse>.CreatePageIterator(graph, page, e =>
            {
                events.Add(e);
                return true;
            });
            await iterator.IterateAsync();
            return events.OrderBy(Start).ToList();
        }

        /// <summary>An event's start in local time (Graph gives it in UTC)</summary>
        public static DateTime Start(Event e) => DateTime.SpecifyKind(DateTime.Parse(e.Start.DateTime), DateTimeKind.Utc).ToLocalTime();

        public static DateTime End(Event e) => DateTime.SpecifyKind(DateTime.Parse(e.End.DateTime), DateTimeKind.Utc).ToLocalTime();
    }

    /// <summary>An event as the RadzenScheduler shows it</summary>
    public class ScheduleAppointment
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public static ScheduleAppointment From(Event e) => new ScheduleAppointment { Id = e.Id, Text = e.Subject, Start = ScheduleFunctions.Start(e), End = ScheduleFunctions.End(e) };
    }
}
