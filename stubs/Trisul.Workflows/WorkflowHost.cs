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
