/*
 * Extends the data context with queries and changes for three kinds of rows: parameter specs and
 * their links to VM templates, the runtime devices recorded for a VM configuration, and the
 * mappings between subscriptions and connections. Reads are LINQ queries over the context's sets,
 * often materialized with ToList and then turned into info objects in memory. Some changes only
 * stage an add or remove and leave the save to the caller, while others call SaveChanges
 * themselves. The two runtime-device changes share a lock so that each one's lookup and change do
 * not interleave with the other's.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using System.ComponentModel.DataAnnotations.Schema;


namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        #region ParamSpec

        /// <summary>
        /// Removes a <see cref="VMTemplateParamSpecData"/> by ID.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="context"></param>
        public void RemoveVMTemplateParamSpec(int id, VConnectDataContext context)
        {
            // The row is looked up through the context that is passed in, and it is removed from
            // that context's set. An id with no matching row does nothing, and nothing is saved
            // here.
            var itemToRemove = context.VMTemplateParamSpecs.FirstOrDefault(p => p.Id == id);
            if (itemToRemove != null)
            {
                context.VMTemplateParamSpecs.Remove(itemToRemove);
            }
        }

        /// <summary>
        /// Only stages a new link row for the context. Nothing is saved here, and there is no check
        /// for an existing link with the same pair of ids.
        /// </summary>
        public void AddVMTemplateParamSpec(int vmTemplateId, int paramSpecId)
        {
            var mapping = new VMTemplateParamSpecData { ParamSpecId = paramSpecId, VMTemplateId = vmTemplateId };
            VMTemplateParamSpecs.Add(mapping);
        }
        public IVMTemplateParamSpecData GetVMTemplateParamSpec(int vmTemplateId)
        {
            // When a template has several linked specs, only the first row the query returns comes
            // back. Null is returned when it has none.
            return VMTemplateParamSpecs.FirstOrDefault(ts => ts.VMTemplateId == vmTemplateId);
        }
        public IParamSpecData GetParamSpecs(int id)
        {
            return ParamSpecs.FirstOrDefault(ps => ps.Id == id);
        }

        public void RemoveParamSpec(int id)
        {
            // SingleOrDefault also throws if more than one row shares the id.
            var paramSpecToRemove = ParamSpecs.SingleOrDefault(ps => ps.Id == id);

            if (paramSpecToRemove == null)
            {
                throw new
                    SelbeLixOpError(string.Format("Param Spec with id {0} does not exist", id));
            }

            // Check for it's dependency in VMTemplate
            if (VMTemplateParamSpecs.Any(ps => ps.ParamSpecId == id))
            {
                throw new
                    SelbeLixOpError(string.Format("Cannot delete Param Spec with id {0} as it is linked to Template", id));
            }

            // Removal and save happen only after both checks pass, so a refused call changes
            // nothing.
            ParamSpecs.Remove(paramSpecToRemove);
            SaveChanges();
        }
        public void CloneParamSpec(ParamSpecInfo paramSpec)
        {
            var dbRecord = ParamSpecs.FirstOrDefault(p => p.Id == paramSpec.Id);
            // An unknown id throws before any field is touched.
            if (dbRecord == null)
            {
                throw new
                    SelbeLixOpError(string.Format("No matching paramspec with id {0} found", paramSpec.Id));
            }

            dbRecord.Name = paramSpec.Name;
            ParamSpecs.Add(dbRecord);
            SaveChanges();
        }

        #endregion
        #region Runtime Devices

        public DbSet<VMRuntimeDevicesData> VMRuntimeDevices { get; set; }

        public List<VMRuntimeDeviceInfo> GetVMRuntimeDevices(string subscriptionId, int vmConfigDataId)
        {
            var runtimeDevicesData = GetVMRuntimeDevicesData(vmConfigDataId);

            var runtimeDevices = new List<VMRuntimeDeviceInfo>();
            foreach (var d in runtimeDevicesData)
            {
                // Only network devices with a non-empty name are renamed through the tenant
                // network format, using the subscription id. Every other device, and any network
                // device with no name, keeps its stored name.
                var deviceName = d.DeviceType == "Network" && !String.IsNullOrEmpty(d.DeviceName) ? 
                    TenantNetworkFormat.GetNetworkDeviceName(subscriptionId, d.DeviceName): d.DeviceName;

                // The parsed custom properties become the device's Information on the returned
                // info object.
                var information = d.GetCustomProperties();

                runtimeDevices.Add(
                    new VMRuntimeDeviceInfo
                    {
                        Name = deviceName,
                        Type = d.DeviceType,
                        Information = information
                    });
            }

            return runtimeDevices;
        }

        public IEnumerable<IVMRuntimeDevicesData> GetVMRuntimeDevicesData(int vmConfigDataId)
        {
            // ToList runs the query now, so the caller receives a list already in memory rather
            // than a deferred query.
            return VMRuntimeDevices.Where(d => d.VMConfigDataId == vmConfigDataId).ToList();
        }

        public VMRuntimeDevicesData GetVMRuntimeDeviceData(int vmConfigDataId, string deviceName, string deviceType)
        {
            // A device is identified by the combination of config id, name and type.
            // AddOrUpdateVMRuntimeDevices uses this match to decide between inserting and
            // updating.
            return VMRuntimeDevices.FirstOrDefault(d => d.VMConfigDataId == vmConfigDataId && d.DeviceName == deviceName && d.DeviceType == deviceType);
        }

        public void RemoveVMRuntimeDevices(IVMRuntimeDevicesData devicesData)
        {
            // The same lock object guards AddOrUpdateVMRuntimeDevices, so a removal cannot
            // interleave with that method's lookup and insert.
            lock (_runtimeDevicesLock)
            {
                var itemToRemove = VMRuntimeDevices
                    .FirstOrDefault(
                        d =>
                        d.VMConfigDataId == devicesData.VMConfigDataId && d.DeviceName == devicesData.DeviceName &&
                        d.DeviceType == devicesData.DeviceType);
                
                // A missing device is ignored. The removal is only staged, because this method
                // does not call SaveChanges.
                if (itemToRemove != null)
                {
                    VMRuntimeDevices.Remove(itemToRemove);
                }
            }
        }

        /// <summary>
        /// Adds or Updates a <see cref="VMRuntimeDevicesData"/>
        /// </summary>
        /// <param name="runtimeDevice"></param>
        public void AddOrUpdateVMRuntimeDevices(IVMRuntimeDevicesData runtimeDevice)
        {
            lock (_runtimeDevicesLock)
            {
                // The lookup and the insert run under the lock so that a caller holding the same
                // lock cannot add a second row for the same key in between.
                var item = GetVMRuntimeDeviceData(runtimeDevice.VMConfigDataId, runtimeDevice.DeviceName, runtimeDevice.DeviceType);
                if (item == null)
                {
                    item = new VMRuntimeDevicesData(runtimeDevice);
                    VMRuntimeDevices.Add(item);
                }
                else
                {
                    // On update only the custom properties string is copied. The other fields of
                    // the stored row stay as they were.
                    var customProperties = runtimeDevice.CustomPropertiesString;
                    item.CustomPropertiesString = customProperties;
                }
                // The save happens inside the lock, so the insert or update is written before
                // another caller holding the lock can look the row up again.
                SaveChanges();
            }
        }

        public Int64 GetStorageUsedForVM(int vmConfigDataId)
        {
            var runtimeDevicesData = GetVMRuntimeDevicesData(vmConfigDataId);
            
            int storageGbUsed = 0;
            foreach (var d in runtimeDevicesData)
            {
                var properties = d.GetCustomProperties();
                // Only devices that carry this exact property key count toward the total.
                var sizeKey = "Size (GB)";
                if (properties.ContainsKey(sizeKey))
                {
                    var sizeValueString = properties[sizeKey];
                    // The text is parsed with 0 passed as the fallback. For example, devices with
                    // sizes "40" and "60" plus one device without the key give 100.
                    storageGbUsed += sizeValueString.TryParseInt(0);
                }
            }

            return storageGbUsed;
        }

        #endregion Runtime Devices


        #region Connections

        public DbSet<SubscriptionConnectionsData> SubscriptionConnections { get; set; }

        public IEnumerable<ConnectionBasicInfo> GetAllConnectionBasicInfos(Expression<Func<IConnectionData, bool>> filter = null)
        {
            // A supplied filter replaces the default rule instead of adding to it, so rows that do
            // not allow management can be returned. ToList runs the query first, and the
            // ConnectionBasicInfo objects are then built in memory.
            if (filter != null)
                return PlatformConnections.Where(filter).ToList().Select(c => new ConnectionBasicInfo(c));

            return PlatformConnections.Where(c => c.IsAllowManagement). ToList().Select(c => new ConnectionBasicInfo(c));
        }

        public List<ConnectionBasicInfo> GetConnectionBasicInfos(string subscriptionId)
        {
            var connectionInfos = new List<ConnectionBasicInfo>();

            // Single throws when the subscription id matches no subscription or more than one,
            // which stops the method before the connections are read.
            var subscription = Subscriptions.Single(s => s.SubscriptionId == subscriptionId);
            foreach (var sc in SubscriptionConnections.Include("Connection").Where(s => s.SubscriptionId == subscriptionId))
            {
                // A connection mapped more than once to the subscription is listed only once. The
                // first row seen for it supplies its type.
                if (connectionInfos.FirstOrDefault(c => c.ConnectionId == sc.ConnectionId) == null)
                {
                    ConnectionBasicInfo info = new ConnectionBasicInfo
                    {
                        ConnectionId = sc.ConnectionId,
                        ConnectionType = sc.ConnectionType,
                        ConnectionName = sc.Connection.ConnectionName,
                    };

                    connectionInfos.Add(info);
                }
            }

            return connectionInfos;
        }

        public ConnectionBasicInfo GetConnectionBasicInfo(string subscriptionId, int subscriptionConnectionId)
        {
            // Single throws unless exactly one mapping matches both the subscription and the
            // mapping id.
            var data = SubscriptionConnections.Include("Connection").Single(s => s.SubscriptionId == subscriptionId && s.Id == subscriptionConnectionId);
            var connectionInfo = new ConnectionBasicInfo()
            {
                ConnectionId = data.ConnectionId,
                ConnectionType = data.ConnectionType
            };

            // A mapping without a loaded connection still returns its id and type, but the name
            // stays unset.
            if (data.Connection != null)
            {
                connectionInfo.ConnectionName = data.Connection.ConnectionName;
            }

            return connectionInfo;
        }

        public bool IsSubscriptionConnectionExists(string subscriptionId, int connectionId)
        {
            // Single throws when the subscription does not exist. A missing subscription is
            // therefore an error here rather than a false result.
            var subscription = Subscriptions.Single(s => s.SubscriptionId == subscriptionId);
            return SubscriptionConnections.Any(s => s.SubscriptionId == subscriptionId && s.ConnectionId == connectionId);
        }

        public ISubscriptionConnectionsData GetSubscriptionConnectionData(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
        {
            var subscription = Subscriptions.Single(s => s.SubscriptionId == subscriptionId);
            // Returns null when no mapping matches, but still throws when there is more than one
            // match or the subscription is missing.
            return SubscriptionConnections.Include("Connection").SingleOrDefault(s => s.SubscriptionId == subscriptionId && s.ConnectionId == connectionId && s.ConnectionType == connectionType);
        }

        public ISubscriptionConnectionsData GetSubscriptionConnectionInfo(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
        {
            var subscription = Subscriptions.Single(s => s.SubscriptionId == subscriptionId);
            // Unlike GetSubscriptionConnectionData, this lookup throws when there is no mapping.
            // Exclusivity is computed for the given subscription.
            var connectionData = SubscriptionConnections.Include("Connection").Single(s => s.SubscriptionId == subscriptionId && s.ConnectionId == connectionId && s.ConnectionType == connectionType);
            return new SubscriptionConnectionInfo(connectionData, connectionData.Connection.ConnectionName, 
                connectionData.Connection.IsEnabledForServiceRequests, connectionData.Connection.IsExclusiveToTenant(subscriptionId));
        }

        public ISubscriptionConnectionsData GetSubscriptionConnectionInfo(string subscriptionId, ConnectionTypeEnum connectionType, string connectionName)
        {
            // The candidates are loaded first so that the name matching below runs in memory with
            // an ordinal, case-insensitive comparison.
            var scList = SubscriptionConnections.Include("Connection").Where(s => s.SubscriptionId == subscriptionId && s.ConnectionType == connectionType).ToList();

            var sc = scList.FirstOrDefault(s => s.Connection.ConnectionName.Equals(connectionName, StringComparison.OrdinalIgnoreCase));
            if (sc == null)
            {
                // Matching falls back from an exact name to a prefix and then to a suffix. For
                // example, "prod" would pick "Prod", then "Production", then "EastProd".
                sc = scList.FirstOrDefault(s => s.Connection.ConnectionName.StartsWith(connectionName, StringComparison.OrdinalIgnoreCase));
            }

            if (sc == null)
            {
                sc = scList.FirstOrDefault(s => s.Connection.ConnectionName.EndsWith(connectionName, StringComparison.OrdinalIgnoreCase));
            }

            // Null is returned only when none of the three passes finds a match.
            if (sc == null) return null;

            return new SubscriptionConnectionInfo(sc, sc.Connection.ConnectionName, 
                sc.Connection.IsEnabledForServiceRequests, sc.Connection.IsExclusiveToTenant(subscriptionId));
        }

        /// <summary>
        /// Retrieve  SubscriptionConnection information
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public IEnumerable<ISubscriptionConnectionsData> GetSubscriptionConnectionInfos(string subscriptionId)
        {
            // Retrieve subscription connections for Provisioning enabled connections
            return from sc in SubscriptionConnections.Include("Connection").Where(s => s.SubscriptionId == subscriptionId && s.Connection.IsEnabledForProvisioning).ToList()
                   select new SubscriptionConnectionInfo(sc, sc.Connection.ConnectionName, 
                       sc.Connection.IsEnabledForServiceRequests, sc.Connection.IsExclusiveToTenant(subscriptionId));
        }

        public IEnumerable<ISubscriptionConnectionsData> GetSubscriptionConnectionInfos(
            ConnectionTypeEnum connectionType, int connectionId)
        {
            // The query runs when the method is called, and each info object is then built in
            // memory. Exclusivity is checked against each row's own subscription id, because this
            // query spans all subscriptions.
            return from sc in
                       SubscriptionConnections.Include("Connection")
                           .Where(
                               s =>
                               s.ConnectionType == connectionType && s.Connection.IsEnabledForProvisioning &&
                               s.ConnectionId == connectionId).ToList()
                   select new SubscriptionConnectionInfo(sc, sc.Connection.ConnectionName, 
                       sc.Connection.IsEnabledForServiceRequests, sc.Connection.IsExclusiveToTenant(sc.SubscriptionId));
        }
        #endregion Connections
    }
}
