/*
 * Wraps an IStateManager so one named role, identified by type and identifier, can be claimed with
 * an expiry and released again when the object is disposed.
 */
using System;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.Common
{
    public class MasterSlaveManager : IDisposable
    {
        private readonly string type;
        private readonly string identifier;
        private readonly TimeSpan expirationDelta;
        private readonly Contracts.IStateManager _stateManager;

        public MasterSlaveManager(string type, string identifier, TimeSpan expirationDelta, Contracts.IStateManager stateManager)
        {
            this.type = type;
            this.identifier = identifier;
            this.expirationDelta = expirationDelta;
            _stateManager = stateManager;
        }

        public Task<bool> IsMaster()
        {
            // When BillingBuildConfigurationHelper.IsDebug() is true, this returns true without
            // contacting the state manager.
            if (BillingBuildConfigurationHelper.IsDebug()) { return Task.FromResult(true); }
            return _stateManager.IsMaster(type, identifier, expirationDelta);
        }

        public void Dispose()
        {
            // Blocks until the release finishes, so a failure surfaces here as an
            // AggregateException.
            _stateManager.ReleaseMaster(type, identifier).Wait();
        }
    }
}
