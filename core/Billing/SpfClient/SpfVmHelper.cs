/*
 * Counts a subscription's networks and virtual machines through the shared VMM client. Admin
 * networks are those both attached to the subscription's VMs on a stamp and granted to the
 * subscription there, while tenant networks are enabled networks on the stamp owned by the
 * subscription. Subscription and stamp ids are strings parsed as GUIDs, so a malformed id throws
 * FormatException.
 */
using SelbeLix.Billing.SpfService;
using SelbeLix.Payment.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using SpfClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.Billing.SpfClient
{
    public class SpfVmHelper
    {
        /// <summary>
        /// Static, so constructing any SpfVmHelper replaces the settings and connection provider
        /// used by all instances.
        /// </summary>
        private static SpfConnectionProvider _spfConnectionProvider;

        private static SpfServerSettings _settings = null;

        public SpfVmHelper(SpfServerSettings settings)
        {
            _settings = settings;
            _spfConnectionProvider = new SpfConnectionProvider(settings);
        }

        private List<SpfNetworkModel> GetVmNetworks(string subscriptionId, string vmmStampId)
        {
            List<SpfNetworkModel> networkList = new List<SpfNetworkModel>();
            // Loads the subscription's VMs on the stamp with their network adapters expanded, then
            // records each network id once across all adapters and machines.
            List<VirtualMachine> virtualMachineList = GetVmmContext(subscriptionId).VirtualMachines.Expand("VirtualNetworkAdapters").Where(vm => vm.Owner.RoleID == Guid.Parse(subscriptionId) && vm.StampId == Guid.Parse(vmmStampId)).ToList();
            foreach (var virtualMachine in virtualMachineList)
            {
                if (virtualMachine.VirtualNetworkAdapters.Count != 0)
                {
                    foreach (var adapater in virtualMachine.VirtualNetworkAdapters.ToList())
                    {
                        if (!networkList.Select(x => x.id.ToString()).Contains(adapater.VMNetworkId.ToString()))
                        {
                            networkList.Add(new SpfNetworkModel { Name = adapater.VMNetworkName, id = adapater.VMNetworkId.GetValueOrDefault() });
                        }
                    }
                }
            }
            return networkList;
        }

        private List<SpfNetworkModel> GetProvisionedNetworks(string subscriptionId, string vmmStampId)
        {
            List<SpfNetworkModel> networkList = new List<SpfNetworkModel>();
            // Keeps enabled networks on the stamp whose grant list contains the subscription's
            // role id.
            List<VMNetwork> officialNetworks = GetVmmContext(subscriptionId).VMNetworks.Expand("GrantedToList").Where(network => network.Enabled == true && network.StampId == Guid.Parse(vmmStampId)).ToList();
            foreach (var network in officialNetworks)
            {
                if (network.GrantedToList.FirstOrDefault(gn => gn.RoleID.HasValue && gn.RoleID.GetValueOrDefault() == Guid.Parse(subscriptionId)) != null)
                {
                    networkList.Add(new SpfNetworkModel { Name = network.Name, id = network.ID });
                }
            }
            return networkList;
        }

        private List<SpfNetworkModel> GetAdminNetworks(string subscriptionId, string vmmStampId)
        {
            List<SpfNetworkModel> vmNetworkList = GetVmNetworks(subscriptionId, vmmStampId);
            List<SpfNetworkModel> provisionedNetworkList = GetProvisionedNetworks(subscriptionId, vmmStampId);
            // Intersects by id: VM networks {A, B} and granted networks {B, C} give {B}.
            return vmNetworkList.Where(v => provisionedNetworkList.Any(p => v.id == p.id)).ToList();
        }

        public int GetAdminNetworksCount(string subscriptionId, string vmmStampId, List<string> addOnNetworkList)
        {
            var adminNetworkIds = GetAdminNetworks(subscriptionId, vmmStampId).Select(n => n.id.ToString()).ToList();
            // A one-entry add-on list yields 1 or 0; otherwise each admin id found in the list
            // counts once, so ids {A, B} with list [B, C] give 1 and an empty list gives 0. Ids
            // compare as Guid.ToString text, lowercase with hyphens.
            return addOnNetworkList.Count == 1 ? (adminNetworkIds.Contains(addOnNetworkList.First())) ? 1 : 0 : adminNetworkIds.Count(x => addOnNetworkList.Contains(x));
        }

        public int GetSpfVmCount(string subscriptionId)
        {
            // Fetches all of the subscription's VMs across every stamp and counts them in memory.
            return GetVmmContext(subscriptionId).VirtualMachines.Where(vm => vm.Owner.RoleID == Guid.Parse(subscriptionId)).ToList().Count;
        }

        /// <summary>
        /// Wraps connection failures in SelbeLixOpError after logging the full exception; the
        /// subscription id appears only in the message.
        /// </summary>
        private VMM GetVmmContext(string subscriptionId)
        {
            try
            {
                return _spfConnectionProvider.GetVmm();
            }
            catch (Exception ex)
            {
                string message = string.Format("Exception while getting the networks for this subscription: '{0}'. \nException:\n{1}", subscriptionId, ex.Message);
                string detailedMessage = string.Format("{0}\nFull Exception:\n{1}", message, ex);
                Log.WriteError("BillingAdapter Service", detailedMessage);
                throw new SelbeLixOpError(message);
            }
        }

        private List<SpfNetworkModel> GetTenantNetworks(string subscriptionId, string vmmStampId)
        {
            var networkList = new List<SpfNetworkModel>();
            // Same enabled-on-stamp query as the provisioned lookup, but keeps networks whose
            // owner role id is the subscription rather than ones granted to it.
            List<VMNetwork> officialNetworks = GetVmmContext(subscriptionId).VMNetworks.Expand("GrantedToList").Where(network => network.Enabled == true && network.StampId == Guid.Parse(vmmStampId)).ToList();
            foreach (var network in officialNetworks)
            {
                if (network.Owner.RoleID != null && network.Owner.RoleID == Guid.Parse(subscriptionId))
                {
                    networkList.Add(new SpfNetworkModel
                    {
                        Name = network.Name,
                        Description = network.Description,
                        id = network.ID,
                        LogicalNetworkName = network.LogicalNetworkName,
                        LogicalNetworkId = network.LogicalNetworkId.ToString()
                    });
                }
            }
            return networkList;
        }

        public int GetTenantNetworksCount(string subscriptionId, string vmmStampId)
        {
            // Counts by building the full tenant network list, including descriptions and logical
            // network details.
            return GetTenantNetworks(subscriptionId, vmmStampId).Count;
        }
    }
}
