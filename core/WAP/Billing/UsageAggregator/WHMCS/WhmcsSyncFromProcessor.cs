/*
 * Runs a periodic background job that syncs client credit balances from the remote billing system.
 * The constructor parses the interval settings and builds a master election on a shared state
 * store, plus a scheduler that calls ProcessAsync. Start triggers the scheduler. Each run does
 * work only while this instance holds the master role and returns the polling interval as the
 * delay before the next run. CloseAsync stops the scheduler, and Dispose releases it and the
 * master election.
 */
using System;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WHMCS;

namespace SelbeLix.WAP.Billing.UsageAggregator.WHMCS
{
    public sealed class WhmcsSyncFromProcessor : IClosable, IDisposable
    {
        private readonly Scheduler scheduler;
        private readonly IStateManager stateManager;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        private readonly TimeSpan pollingInterval;

        private readonly MasterSlaveManager masterSlaveManager;

        private readonly WhmcsSyncClientFundsProcessor syncClientFundsProcessor;
        [Obsolete]
        private readonly WhmcsSyncClientProductsProcessor syncClientProductsProcessor;

        /// <summary>
        /// The same name keys both the master election and the scheduler, so every instance
        /// contends for one shared role.
        /// </summary>
        public static string StateName
        {
            get { return typeof(WhmcsSyncFromProcessor).Name; }
        }

        public WhmcsSyncFromProcessor(WHMCSSettings settings, NotificationsSettings notificationsSettings, CoreSettings coreSettings, string instanceIdentifier, IStateManager stateManager, ISelbeLixBillingRepositoryFactory repoFactory)
        {
            this.stateManager = stateManager;
            _repoFactory = repoFactory;

            // Interval settings are whole seconds held as strings, so "300" becomes five minutes;
            // int.Parse throws on empty or non-numeric values, which fails construction.
            this.pollingInterval = TimeSpan.FromSeconds(int.Parse(settings.PollingIntervalSeconds));
            var errorBackoffInterval = TimeSpan.FromSeconds(int.Parse(settings.ErrorBackoffIntervalSeconds));
            var isMasterExpiration = TimeSpan.FromSeconds(int.Parse(settings.IsMasterExpirationInSeconds));
            // The instance identifier distinguishes this process from others in the election.
            this.masterSlaveManager = new MasterSlaveManager(WhmcsSyncFromProcessor.StateName, instanceIdentifier, isMasterExpiration, this.stateManager);
            this.scheduler = new Scheduler(StateName, this.ProcessAsync, errorBackoffInterval);
            // ProductIdCSV is split on commas to form the product id filter.
            var productsList = settings.ProductIdCSV.SplitX(',');
            // One REST client, built from the configured URL and credentials, is shared by both
            // processors.
            var client = new SelbeLix.WAP.Billing.Common.WHMCS.WHMCSRestClient(new Uri(settings.Url), settings.UserName, settings.Password);
            this.syncClientFundsProcessor = new WhmcsSyncClientFundsProcessor(settings, client, repoFactory);
            this.syncClientProductsProcessor = new WhmcsSyncClientProductsProcessor(productsList, settings, notificationsSettings, coreSettings, client, repoFactory);
        }

        public void Start()
        {
            this.scheduler.Invoke();
        }

        /// <summary>
        /// Returns true at once when there is no scheduler; otherwise the result comes from
        /// stopping the scheduler within the timeout.
        /// </summary>
        public Task<bool> CloseAsync(TimeSpan timeout)
        {
            return this.scheduler == null ? Task.FromResult(true) : this.scheduler.StopAsync(timeout);
        }

        internal async Task<TimeSpan> ProcessAsync()
        {
            // A non-master instance skips the work but stays scheduled at the same polling
            // interval.
            var isMaster = await this.masterSlaveManager.IsMaster();
            if (!isMaster)
            {
                return this.pollingInterval;
            }

            await syncClientFundsProcessor.ProcessAsync();
            return this.pollingInterval;
        }

        public void Dispose()
        {
            if (this.scheduler != null)
            {
                this.scheduler.Dispose();
            }

            if (this.masterSlaveManager != null)
            {
                this.masterSlaveManager.Dispose();
            }
        }
    }
}
