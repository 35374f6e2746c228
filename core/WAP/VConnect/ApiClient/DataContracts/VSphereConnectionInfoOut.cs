/*
 * Presents a vSphere connection built from VSphereConnectionInfo. The constructor copies most
 * plain fields but leaves out Password and the creation and update details, and it turns the JSON
 * strings for networks and DV switches into lists. Several read-only properties (id, name,
 * displayName, Status, Type, IsVCenter) are computed from stored fields rather than held.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VSphereConnectionInfoOut
    {
        public int ConnectionId { get; set; }

        /// <summary>
        /// ConnectionId 42 gives id "42"; name returns the same text.
        /// </summary>
        public string id { get { return ConnectionId.ToString(); } }

        public string ConnectionName { get; set; }

        public string name { get { return id; } }

        public string displayName { get {
                // For example, ConnectionName "Lab", Datacenter "DC1" and Cluster "C1" give "Lab
                // (DC1 / C1)"; null parts show as empty.
                return String.Format("{0} ({1} / {2})", ConnectionName, Datacenter, Cluster);
            } 
        }

        public string Url { get; set; }

        public string UserName { get; set; }

        public bool IsNotDisableSSO { get; set; }

        public bool IsNotIgnoreCert { get; set; }

        public LicenseInfoOut License { get; set; }

        public bool IsEnabledForProvisioning { get; set; }

        public bool IsEnabledForServiceRequests { get; set; }

        public string Status {
            get
            {
                // Reflects only IsEnabledForProvisioning; IsEnabledForServiceRequests has no
                // effect here.
                return IsEnabledForProvisioning ? "Enabled" : "Disabled";
            }
        }

        public string Type { get { return "VSphereConnection"; } }

        public string Datacenter { get; set; }

        public string Cluster { get; set; }

        public string Datastores { get; set; }

        public string OperationTemplatesDirectory { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        /// <summary>
        /// Derived from ConnectionType rather than copied from VSphereConnectionInfo.IsVCenter.
        /// </summary>
        public bool IsVCenter { get { return ConnectionType == ConnectionTypeEnum.VCenter; } }

        /// <summary>
        /// The copying constructor does not set this, so it stays null until a caller fills it.
        /// </summary>
        public List<ResourceCommandOut> CustomCommands { get; set; }

        public List<VSphereNetworkInfo> Networks { get; set; }

        public ConnectionTypeEnum BackupProvider { get; set; }

        public List<VSphereDVSwitchInfo> DVSwitches { get; set; }

        public VSphereConnectionInfoOut()
        {
        }

        public VSphereConnectionInfoOut(VSphereConnectionInfo data)
            : this()
        {
            ConnectionId = data.ConnectionId;
            ConnectionName = data.ConnectionName;
            Url = data.Url;
            UserName = data.UserName;
            IsNotDisableSSO = data.IsNotDisableSSO;
            IsNotIgnoreCert = data.IsNotIgnoreCert;
            License = data.License;
            IsEnabledForProvisioning = data.IsEnabledForProvisioning;
            IsEnabledForServiceRequests = data.IsEnabledForServiceRequests;
            Datacenter = data.Datacenter;
            Cluster = data.Cluster;
            ConnectionType = data.ConnectionType;
            Datastores = data.Datastores;
            OperationTemplatesDirectory = data.OperationTemplatesDirectory;
            Networks = GetConnectionNetworks(data.Networks);
            DVSwitches  = GetConnectionDVSwitches(data.DVSwitches);
            BackupProvider = data.BackupProvider;
        }
        /// <summary>
        /// A null or empty string gives an empty list. Otherwise Json.NET parses the string, so
        /// malformed JSON throws and the literal null yields null.
        /// </summary>
        private static List<VSphereNetworkInfo> GetConnectionNetworks(string networksString)
        {
            if (String.IsNullOrEmpty(networksString))
            {
                return new List<VSphereNetworkInfo>();
            }
            else
            {
                return JsonConvert.DeserializeObject<List<VSphereNetworkInfo>>(networksString);
            }
        }
        /// <summary>
        /// Handles DV switch entries the same way GetConnectionNetworks handles networks.
        /// </summary>
        private static List<VSphereDVSwitchInfo> GetConnectionDVSwitches(string dvsString)
        {
            if (String.IsNullOrEmpty(dvsString))
            {
                return new List<VSphereDVSwitchInfo>();
            }
            else
            {
                return JsonConvert.DeserializeObject<List<VSphereDVSwitchInfo>>(dvsString);
            }
        }
    }
}
