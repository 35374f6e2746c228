/*
 * Updates the comma-separated datastore list stored on a platform connection. It refuses the
 * change if any subscription linked to that connection still stores a datastore that the new list
 * drops. The connection record and its subscription links are read from this context, and each
 * distinct subscription's "Storages" property is checked. Only then is the connection stamped and
 * saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Newtonsoft.Json;
using DataMapper = SelbeLix.Operations.Common.DataMapper;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        public static readonly string WilcardUserIdentityName = "*";

        static readonly object _runtimeDevicesLock = new Object();

        public void UpdateConnectionDatastores(IVSphereConnectionData connection)
        {
            // Entries are not trimmed, so "a, b" gives "a" and " b"; a null Datastores string
            // gives an empty list.
            var connectionDatastores = connection?.Datastores?.Split(',')?.ToList() ?? new List<string>();

            var platformConnectionData = PlatformConnections.FirstOrDefault(c => c.ConnectionId == connection.ConnectionId);

            if (platformConnectionData == null)
                throw new Exception("Connection doesnt exists");

            var subConnections = SubscriptionConnections.Where(c => c.ConnectionId == connection.ConnectionId)?.ToList();

            // Keeps one link per subscription name, so a subscription linked several times is
            // checked once.
            var subConnectionsRefs = subConnections?.GroupBy(sc => sc.Subscription.SubscriptionName)?
                .Select(g => g.First());

            foreach (var subConnection in subConnectionsRefs)
            {
                var connectionStorages = new List<string>();
                var storagesCustomProp = subConnection.GetCustomProperty("Storages");
                if (!string.IsNullOrEmpty(storagesCustomProp))
                {
                    connectionStorages = JsonConvert.DeserializeObject<List<string>>(storagesCustomProp);
                }
                // Example: stored ["ds1","ds2"] against a new list ["ds1"] leaves ["ds2"], which
                // blocks the update.
                var deletedDataStores = connectionStorages?.Except(connectionDatastores)?.ToList() ?? new List<string>();

                if (deletedDataStores.Count > 0)
                {
                    var usedDataStores = string.Join(", ", deletedDataStores);
                    throw new SelbeLix.WAP.Common.SelbeLixOpError($"Deselected DataStores '{usedDataStores}' are associated to subscriptions.");
                }
            }

            platformConnectionData.LastUpdatedTime = DateTime.UtcNow;
            // Reached only after every subscription passes; the record's own IsEncrypted flag and
            // a key name are passed along with the raw string.
            platformConnectionData.SetCustomProperty("Datastores", connection.Datastores, platformConnectionData.IsEncrypted, "PlatformConnectionsProtectKey");
            SaveChanges();
        }
    }
}
