namespace SelbeLix.WAP.VConnect.Common
{
    using System;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Api.Data;
    using Trisul.Workflows.RequestManagementService;

    /// <summary>
    /// The workflow host as one of the web app's background services: it is kept in the same list
    /// as the deployment service and the scheduled tasks, and reports its health with them.
    /// </summary>
    public class WorkflowHostService : Trisul.Workflows.WorkflowHost.WorkflowHostService, IBackgroundService
    {
        public WorkflowHostService(string hostName, RequestManagementServiceContext rmsContext)
            : base(hostName, rmsContext)
        {
        }

        /// <summary>
        /// Healthy while the host runs, otherwise unhealthy.
        /// </summary>
        public IAgentHealthData GetHealth()
        {
            var now = DateTime.UtcNow;
            return new AgentHealthData
            {
                AgentId = "WorkflowHostService",
                MachineName = HostName,
                IPAddress = Utils.GetMachineIPAddressUsingDNS(),
                Port = 0,
                IsEnabled = IsRunning,
                HealthStatus = IsRunning ? AgentHealthStatus.Healthy : AgentHealthStatus.Unhealthy,
                Timestamp = now,
                LastUpdateTimestamp = now
            };
        }
    }
}
