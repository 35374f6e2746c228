using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Engine
{
    /// <summary>
    /// Keeps the AgentHealthData table up to date with the health of the background services
    /// </summary>
    public class AgentHealthStatusUpdaterScheduledTask : VConnectScheduledTaskBase
    {
        /// <summary>
        /// Read once in the static constructor; a missing or non-numeric setting falls back to 5
        /// minutes.
        /// </summary>
        static TimeSpan Interval;
        /// <summary>
        /// Kept here as well as being passed to the base class.
        /// </summary>
        private readonly IVConnectRepositoryFactory _repositoryFactory;
        private List<IBackgroundService> agentServices;

        static AgentHealthStatusUpdaterScheduledTask()
        {
            double minutes;
            if (!double.TryParse(SelbeLix.WAP.Common.Utils.TryGetAppSetting("AgentHealthStatusTaskTimerInterval", ""), out minutes))
                minutes = 5.0;
            Interval = TimeSpan.FromMinutes(minutes);
        }

        /// <summary>
        /// Updates the AgentHealthData table in DB
        /// </summary>
        /// <param name="repositoryFactory">To access SQL DB</param>
        /// <param name="agentServices">It is set to backgroundService</param>
        public AgentHealthStatusUpdaterScheduledTask(IVConnectRepositoryFactory repositoryFactory, List<IBackgroundService> agentServices)
            :
            base(repositoryFactory, "AgentHealthStatusUpdaterScheduledTask", Interval)
        {
            this._repositoryFactory = repositoryFactory;
            this.agentServices = agentServices;
        }

        /// <summary>
        /// Whenever this DoProcess() is invoked (Every 5 minutes by Default, configurable in the Config file) this method will update the AgentHealthData table in DB
        /// If it is Demo mode its not doing any process
        /// Adding or Updating the health of AgentHealth data in DB
        /// </summary>
        public override void DoProcess()
        {
            if (Utils.IsDemoMode)
                return;

            using (var context = this.GetDataContext())
            {
                // This task records its own health first, and its entry is skipped in the loop
                // below so it is not written twice.
                context.AddOrUpdateAgentHealth(this.GetHealth());
                foreach (var agentService in agentServices)
                {
                    if (agentService != this)
                    {
                        var data = GetAgentHealth(agentService);
                        if (data != null)
                        {
                            context.AddOrUpdateAgentHealth(data);
                        }
                    }
                }
                // All entries are saved together once, after the loop.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Gets the health of a background service
        /// </summary>
        /// <param name="agentService">Various background services</param>
        /// <returns>returns health data of the service, or null if it could not be read</returns>
        private IAgentHealthData GetAgentHealth(IBackgroundService agentService)
        {
            // A service whose health cannot be read is left out of this run rather than stopping
            // the updates for the other services.
            try
            {
                return agentService.GetHealth();
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
