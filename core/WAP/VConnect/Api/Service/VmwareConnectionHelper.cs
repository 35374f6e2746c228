/*
 * Resolves where a subscription's VMware connection lives. It reads the subscription's connection
 * record and, for vCenter connections, loads the matching platform connection. It returns the
 * lowercased host name from that connection's server URL together with its datacenter and cluster.
 * Any other connection type throws before a URL is parsed.
 */
using System;
using System.Data.Entity;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    class VmwareConnectionHelper
    {
        public static VmwareHostDetails GetVMwareHostConnectionDetails(IVConnectRepository repository, string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
        {
            var subcriptionConnnectioninfo = repository.GetSubscriptionConnectionInfo(subscriptionId, connectionId, connectionType);
            VSphereConnectionInfo dbConnctionInfo = null;
            // Only VCenter is handled; every other connection type ends in a plain Exception whose
            // message names the type.
            if (connectionType == ConnectionTypeEnum.VCenter)
            {
                dbConnctionInfo = new VSphereConnectionInfo(
                    repository.PlatformConnections.Find(subcriptionConnnectioninfo.ConnectionId));
            }
            else
            {
                throw new Exception($"VM management not implemented for the connection type { connectionType }");
            }

            // The Uri constructor throws if HostServerUrl is not an absolute URI; only its host
            // part is kept, lowercased, so the scheme, port and path are dropped.
            var uriObj = new Uri(dbConnctionInfo.HostServerUrl);

            return new VmwareHostDetails(uriObj.Host.ToLower(), dbConnctionInfo.Datacenter, dbConnctionInfo.Cluster);
        }
    }

    /// <summary>
    /// Holds the three values as properties that are set once by the constructor, because their
    /// setters are private.
    /// </summary>
    internal class VmwareHostDetails
    {
        public VmwareHostDetails(string hostServerName, string dataCenter, string cluster)
        {
            this.HostServerName = hostServerName;
            this.DataCenter = dataCenter;
            this.Cluster = cluster;
        }

        public string HostServerName { get; private set; }
        public string DataCenter { get; private set; }
        public string Cluster { get; private set; }
    }
}
