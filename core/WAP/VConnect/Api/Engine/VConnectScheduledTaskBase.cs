using System;
using System.Diagnostics;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Engine.Queues;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
namespace SelbeLix.WAP.VConnect.Api.Engine
{
    /// <summary>
    /// Base class for all scheduled tasks in VConnect API service
    /// </summary>
    abstract public class VConnectScheduledTaskBase : ScheduledTaskBase, IBackgroundService
    {
        /// <summary>
        /// Repository factory
        /// </summary>
        protected IVConnectRepositoryFactory _repositoryFactory;
        /// <summary>
        /// Health information
        /// </summary>
        protected Data.AgentHealthData healthInfo;

        /// <summary>
        /// Doer function for each task which derives from base class.
        /// </summary>
        public abstract void DoProcess();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="repositoryFactory">Reposiotry factory for accessing repositories</param>
        /// <param name="name">Task name</param>
        /// <param name="interval">Time interval between two consecutive runs of the task</param>
        public VConnectScheduledTaskBase(IVConnectRepositoryFactory repositoryFactory, string name, TimeSpan interval) :
            this(repositoryFactory, name, interval, TimeSpan.FromMilliseconds(interval.TotalMilliseconds * 10))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="repositoryFactory">Reposiotry factory for accessing repositories</param>
        /// <param name="taskName">Task name</param>
        /// <param name="interval">Time interval between two consecutive runs of the task</param>
        /// <param name="processingTimeout">Time out for task run</param>
        public VConnectScheduledTaskBase(IVConnectRepositoryFactory repositoryFactory, string taskName, TimeSpan interval, TimeSpan processingTimeout)
            : base(taskName, interval, processingTimeout)
        {
            // Must be set before UpdateHealth runs, since health reporting and Process depend on
            // the factory.
            _repositoryFactory = repositoryFactory;

            // Agent id is the task name, so each task reports health under its own id; port is
            // always zero.
            healthInfo = new Data.AgentHealthData()
            {
                AgentId = _taskName,
                HealthStatus = AgentHealthStatus.Unknown,
                IsEnabled = true,
                MachineName = Environment.MachineName,
                IPAddress = Utils.GetMachineIPAddressUsingDNS(),
                Port = 0
            };
            // A task reports Inprocess from construction until its first run completes.
            UpdateHealth(AgentHealthStatus.Inprocess);
        }

        /// <summary>
        /// Process method
        /// </summary>
        public override void Process()
        {
            try
            {
                string message;
                // Invalid DB settings mark the task Unhealthy and skip the run without throwing.
                if (!_repositoryFactory.ValidateDbSetting(out message))
                {
                    UpdateHealth(AgentHealthStatus.Unhealthy, string.Format("DB settings are invalid {0}. ", message));
                    return;
                }

                DoProcess();
                // Healthy is only recorded after DoProcess returns without an exception.
                UpdateHealth(AgentHealthStatus.Healthy);
            }
            catch (Exception e)
            {
                // Record the failure before rethrowing so health reflects the error even if the
                // caller stops the task.
                UpdateHealth(AgentHealthStatus.Unhealthy, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Get health data
        /// </summary>
        /// <returns></returns>
        public IAgentHealthData GetHealth()
        {
            return healthInfo;
        }

        /// <summary>
        /// Update health data
        /// </summary>
        /// <param name="status">AgentHealthStatus</param>
        /// <param name="message">Message</param>
        protected void UpdateHealth(AgentHealthStatus status, string message = null)
        {
            var now = DateTime.UtcNow;
            // A stopping task reports itself as disabled on every health update.
            healthInfo.IsEnabled = !IsStopping;
            healthInfo.HealthStatus = status;
            healthInfo.Message = message;
            healthInfo.Timestamp = now;
            healthInfo.LastUpdateTimestamp = now;
        }

        /// <summary>
        /// Fetches the contxt from factory.
        /// </summary>
        /// <returns>Operations Provider repository</returns>
        public IVConnectRepository GetDataContext()
        {
            // Each call creates a new repository; the caller owns it and must dispose it.
            return _repositoryFactory.Create();
        }
    }
}
