// Stands in for the Trisul (Lanvitor) workflow host service (Trisul.Workflows.WorkflowHost) and the
// request-management database set-up (Trisul.Workflows.RequestManagement.DataContext). No Workflow
// runtime runs: the host only records whether it was started for its request-management context.
using System;
using Trisul.Workflows.RequestManagementService;

namespace Trisul.Workflows.WorkflowHost
{
    public class WorkflowHostService
    {
        public WorkflowHostService(string hostName, RequestManagementServiceContext rmsContext)
        {
            HostName = hostName;
            RmsContext = rmsContext ?? throw new ArgumentNullException(nameof(rmsContext));
        }

        public string HostName { get; }
        public RequestManagementServiceContext RmsContext { get; }
        public bool IsRunning { get; private set; }

        public void Initialize() { }
        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;
    }
}

namespace Trisul.Workflows.RequestManagement.DataContext
{
    public static class RmsDbConfigurer
    {
        /// <summary>Prepares the request-management store for the connection string; the stand-in keeps it in memory.</summary>
        public static bool ConfigureDb(string requestManagementConnectionString, bool isUpdate)
        {
            if (string.IsNullOrEmpty(requestManagementConnectionString)) throw new ArgumentException("The request management connection string is required.");
            return true;
        }
    }
}

namespace Trisul.Workflows.WorkflowHost.SqlTracking
{
    using Trisul.Workflows.Contracts.Models.Tracking;

    public class WorkflowInstanceEventsTable : WorkflowInstanceEvent { }
    public class ActivityInstanceEventsTable : ActivityInstanceEvent { }
    public class BookmarkResumptionEventsTable : BookmarkResumptionEvent { }
    public class CustomTrackingEventsTable : CustomTrackingEvent { }
    public class ExtendedActivityEventsTable : ExtendedActivityEvent { }

    /// <summary>The workflow tracking tables; no Workflow runtime runs here, so they hold no rows.</summary>
    public class TrackingDbContext : IDisposable
    {
        public System.Linq.IQueryable<WorkflowInstanceEventsTable> WorkflowInstanceEventsTables { get; } = System.Linq.Queryable.AsQueryable(new WorkflowInstanceEventsTable[0]);
        public System.Linq.IQueryable<ActivityInstanceEventsTable> ActivityInstanceEventsTables { get; } = System.Linq.Queryable.AsQueryable(new ActivityInstanceEventsTable[0]);
        public System.Linq.IQueryable<BookmarkResumptionEventsTable> BookmarkResumptionEventsTables { get; } = System.Linq.Queryable.AsQueryable(new BookmarkResumptionEventsTable[0]);
        public System.Linq.IQueryable<CustomTrackingEventsTable> CustomTrackingEventsTables { get; } = System.Linq.Queryable.AsQueryable(new CustomTrackingEventsTable[0]);
        public System.Linq.IQueryable<ExtendedActivityEventsTable> ExtendedActivityEventsTables { get; } = System.Linq.Queryable.AsQueryable(new ExtendedActivityEventsTable[0]);
        public void Dispose() { }
    }
}
