using ZenleRen.Components.Schedule;
using Microsoft.Graph.Models;
using Microsoft.Graph;
using ZenleRen365.Shared;
using ValdaDex.Services;

namespace ValdaDex.Services
{
    // Primary Data Service for the App. This is used to store frequently accessed Database/GraphService information
    public class DataService
    {
        public bool Connected { get; set; } // Whether we've retrieved information from the Graph Service
        public List<Microsoft.Graph.Models.Event> UpcomingEvents { get; set; } // Any upcoming events for the current user
        public List<ZenleRenTask> Actionitems { get; set; } // Any Actionitems that the user has
        public List<Microsoft.Graph.Models.PlannerPlan> Projects { get; set; } // List of Projects the user has access to
        public List<Microsoft.Graph.Models.Event> NextWkCalendar { get; set; } // List of Events in the users calendar

        public GraphServiceClient _graph { get; set; }
        /// <summary>
        /// All lists start empty so pages can enumerate them before PopulateData has run.
        /// </summary>
        public DataService()
        {
            Connected = false;
            UpcomingEvents = new List<Microsoft.Graph.Models.Event>();
            Actionitems = new List<ZenleRenTask>();
            Projects = new List<Microsoft.Graph.Models.PlannerPlan>();
            NextWkCalendar = new List<Microsoft.Graph.Models.Event>();
        }
        /// <summary>
        /// Only NextWkCalendar is refreshed here; the other lists keep their current contents. The
        /// parameter shadows the _graph property, which is left unchanged.
        /// </summary>
        public async Task PopulateData(GraphServiceClient _graph)
        {
            NextWkCalendar = await new ScheduleFunctions().GetNextWeeksEvents(_graph);
            // A null result is replaced with an empty list, so NextWkCalendar is never null after
            // this call.
            if (NextWkCalendar == null)
            {
                NextWkCalendar = new List<Microsoft.Graph.Models.Event>();
            }
        }
    }
}
