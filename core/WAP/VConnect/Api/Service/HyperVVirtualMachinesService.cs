/*
 * Fetches the Hyper-V virtual machines of a subscription through a client from SpfClientFactory
 * for the given connection, and maps each to a HyperVVirtualMachine holding id, name, path,
 * subscription and status. The three public methods share that shape: one returns all VMs, one the
 * VMs from the user-role query, and one all VMs filtered to a given set of ids. Each wraps the
 * fetch and mapping in a try block that logs any exception to the event log and rethrows it as
 * SelbeLixOpError naming the connection, so callers get the message but not the original exception
 * type or stack. The client is requested from the factory on each call.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class HyperVVirtualMachinesService : AbstractService
    {

        public HyperVVirtualMachinesService(bool isAdmin) : base(isAdmin) { }

        /// <summary>
        /// Any failure is logged and rethrown as SelbeLixOpError naming the connection, so callers
        /// see one error type.
        /// </summary>
        public System.Collections.Generic.List<HyperVVirtualMachine> GetVMsForSubscription(string subscriptionId, SpfVmCloudConnection spfConnection)
        {
            try
            {
                var spfVms = this.GetAllVMsFromHyperV(subscriptionId, spfConnection);

                var vms = new System.Collections.Generic.List<HyperVVirtualMachine>();
                foreach (var spfVm in spfVms)
                {
                    vms.Add(convert(subscriptionId, spfVm));
                }
                return vms;
            }
            catch (System.Exception e)
            {
                // If spfConnection is null, reaching this line throws NullReferenceException,
                // which leaves the method in place of SelbeLixOpError.
                var message = string.Format("Failed to fetch VM info from SpfVMCloud connection '{0}'. Reason:{1}", spfConnection.ConnectionName, e.Message);
                EventLogLogger.LogError(message);

                throw new SelbeLixOpError(message);
            }
        }
        /// <summary>
        /// Same as the first overload except for the client call it makes, so mapping and error
        /// handling match.
        /// </summary>
        public System.Collections.Generic.List<HyperVVirtualMachine> GetAllUserRoleVMsForSubscription(string subscriptionId, SpfVmCloudConnection spfConnection)
        {
            try
            {
                var spfVms = this.GetAllUserRoleVMsFromHyperV(subscriptionId, spfConnection);

                var vms = new System.Collections.Generic.List<HyperVVirtualMachine>();
                foreach (var spfVm in spfVms)
                {
                    vms.Add(convert(subscriptionId, spfVm));
                }
                return vms;
            }
            catch (System.Exception e)
            {
                var message = string.Format("Failed to fetch VM info from SpfVMCloud connection '{0}'. Reason:{1}", spfConnection.ConnectionName, e.Message);
                EventLogLogger.LogError(message);

                throw new SelbeLixOpError(message);
            }
        }
        /// <summary>
        /// Fetches every VM and filters locally, checking each VM against vmIds in turn: 50 VMs and
        /// 3 ids means up to 150 string comparisons. An empty vmIds gives an empty list.
        /// </summary>
        public System.Collections.Generic.List<HyperVVirtualMachine> GetVMsForSubscription(string subscriptionId, System.Collections.Generic.IEnumerable<string> vmIds, SpfVmCloudConnection spfConnection)
        {
            try
            {
                var spfVms = this.GetAllVMsFromHyperV(subscriptionId, spfConnection);

                var vms = new System.Collections.Generic.List<HyperVVirtualMachine>();
                foreach (var spfVm in spfVms)
                {
                    // Enumerable.Contains uses default string equality, so an id must match
                    // UniqueId.ToString() exactly, letter case included. A null vmIds throws here
                    // once any VM is returned and is reported as SelbeLixOpError.
                    if (!System.Linq.Enumerable.Contains(vmIds, spfVm.UniqueId.ToString())) { continue; }
                    vms.Add(convert(subscriptionId, spfVm));
                }
                return vms;
            }
            catch (System.Exception e)
            {
                var message = string.Format("Failed to fetch VM info from SpfVMCloud connection '{0}'. Reason:{1}", spfConnection.ConnectionName, e.Message);
                EventLogLogger.LogError(message);

                throw new SelbeLixOpError(message);
            }
        }

        private System.Collections.Generic.List<SpfVirtualMachine> GetAllVMsFromHyperV(string subscriptionId, SpfVmCloudConnection spfConnection)
        {
            return getSpfClient(spfConnection).GetVirtualMachines(subscriptionId);
        }
        private System.Collections.Generic.List<SpfVirtualMachine> GetAllUserRoleVMsFromHyperV(string subscriptionId, SpfVmCloudConnection spfConnection)
        {
            return getSpfClient(spfConnection).GetAllUserRoleVirtualMachines(subscriptionId);
        }

        /// <summary>
        /// Id is taken from UniqueId.ToString(), the same form the filtering overload compares
        /// against, and Path comes from SourcePath.
        /// </summary>
        private static HyperVVirtualMachine convert(string subscriptionId, SpfVirtualMachine spfVm)
        {
            return new HyperVVirtualMachine
            {
                Id = spfVm.UniqueId.ToString(),
                Name = spfVm.Name,
                Path = spfVm.SourcePath,
                SubscriptionId = subscriptionId,
                Status = spfVm.Status
            };
        }

        /// <summary>
        /// Each fetch goes through this single point, so all three public methods use the client
        /// for the connection they are given.
        /// </summary>
        private static ICASpfClient getSpfClient(SpfVmCloudConnection spfConnection)
        {
            return SpfClientFactory.GetSpfClient(spfConnection);
        }
    }
}
