/*
 * Runs vSphere inventory queries through the VMware.Vim client and returns each answer wrapped in
 * a CAVimClientResult. The constructor stores connection settings in ConnectionInfo. Each public
 * query passes a lambda to ExecuteOperation, which hands it to CAVimExecutionHelper together with
 * this client. Inside the lambda, the CAVimCacheItem supplies the client (Client) and the search
 * helper (SI). Most queries first resolve a datacenter MoRef, then call FindEntityViews with a
 * NameValueCollection filter and a property list, and map the entity views into contract objects.
 * Two static helpers, for random strings and traced messages, do not touch the server.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using VMware.Vim;

namespace SelbeLix.VMware.VimClient
{
    using VimClient = global::VMware.Vim.VimClient;
    /// <summary>
    /// Apart from the static helpers, every member that talks to vCenter goes through
    /// ExecuteOperation, so all of them share the one ConnectionInfo built when the client is
    /// constructed.
    /// </summary>
    class CAVimClient : ICAVimClient
    {
        /// <summary>
        /// Only copies the connection data and flags into ConnectionInfo and opens no connection,
        /// so a wrong URL or password shows up only when an operation runs.
        /// </summary>
        internal CAVimClient(IVSphereConnectionData hc, bool isNotDisableSSO = false, bool isNotIgnoreCert = true,
            string hostName = null, string resourcePoolName = null, string folderName = null, string rootFolderPath = null, bool isUseConnectionCache = true)
        {
            ConnectionInfo = new CAVimClientConnectionInfo()
            {
                Url = hc.HostServerUrl,
                Username = hc.UserName,
                Password = hc.Password,
                Datacenter = hc.Datacenter,
                Cluster = hc.Cluster,
                IsNotDisableSSO = isNotDisableSSO,
                IsNotIgnoreCert = isNotIgnoreCert,
                HostName = hostName,
                ResourcePoolName = resourcePoolName,
                FolderName = folderName,
                RootFolderPath = rootFolderPath,
                IsUseConnectionCache = isUseConnectionCache
            };
        }

        /// <summary>
        /// Settable after construction, and this instance is passed to the execution helper on
        /// every call, so changing it affects later operations.
        /// </summary>
        internal CAVimClientConnectionInfo ConnectionInfo { get; set; }

        public bool IsDirectHostMode
        {
            get
            {
                // True only when Datacenter and Cluster are both null or empty and HostName has
                // text. For example, Datacenter "", Cluster null and HostName "esx01" give true;
                // any non-empty Datacenter gives false.
                return string.IsNullOrEmpty(ConnectionInfo.Datacenter) && string.IsNullOrEmpty(ConnectionInfo.Cluster) && !string.IsNullOrEmpty(ConnectionInfo.HostName);
            }
        }

        /// <summary>
        /// Without isPassword the result is lower, upper, lower and upper letters followed by two
        /// numbers, such as "aBcD123454567". With isPassword, an extra lowercase letter leads and
        /// two punctuation characters are placed after the second and fourth letters. Each number
        /// has 4 or 5 digits, so the length is 12–14 characters, or 15–17 with isPassword.
        /// </summary>
        public static string GenerateRandomString(bool isPassword = false)
        {
            // Pool for the two punctuation characters, which appear in the output only when
            // isPassword is true.
            char[] punctuations = { '@', '$', '#', '!', '-', '_', '+' };

            using (var r = RandomNumberGenerator.Create())
            {
                // The upper bound of NextRandom is exclusive, so 97..122 cast to char gives 'a'
                // through 'z'.
                char c = (char)NextRandom(r, 97, 123);
                char j = (char)NextRandom(r, 97, 123);
                char s = (char)NextRandom(r, 97, 123);
                char t = (char)NextRandom(r, 97, 123);

                // Upper-casing the second and fourth letters guarantees that both letter cases
                // occur in every result.
                j = char.ToUpper(j);
                t = char.ToUpper(t);

                // Each value lies in 2000..19999, so it adds 4 or 5 digits to the tail.
                int r1 = NextRandom(r, 2000, 20000);
                int r2 = NextRandom(r, 2000, 20000);
                // c1, x and x1 are drawn on every call; the format below simply leaves them out
                // when isPassword is false.
                char c1 = (char)NextRandom(r, 97, 123);
                char x = punctuations[NextRandom(r, 0, punctuations.Length)];
                char x1 = punctuations[NextRandom(r, 0, punctuations.Length)];
                // Placeholder order is c1, c, j, x, s, t, x1, r1, r2; the three password-only
                // slots become empty strings otherwise.
                string arrInputs = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}",
                    isPassword ? c1.ToString() : "", c, j, isPassword ? x.ToString() : "", s, t,
                    isPassword ? x1.ToString() : "", r1, r2
                    );
                return arrInputs;
            }
        }

        /// <summary>
        /// Reads four random bytes as a uint and maps them into [minValue, maxValue) with a modulo.
        /// For example, value 1000 with 97..123 gives 1000 % 26 = 12, so the result is 109.
        /// maxValue must exceed minValue, because a zero span makes the modulo divide by zero.
        /// </summary>
        private static int NextRandom(RandomNumberGenerator rng, int minValue, int maxValue)
        {
            var bytes = new byte[4];
            rng.GetBytes(bytes);
            uint value = BitConverter.ToUInt32(bytes, 0);
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

        public static string WriteMessage(string message, params object[] args)
        {
            // The same composite format and arguments feed both the trace and the returned string,
            // so the placeholders must match args or the formatting throws.
            Trace.TraceInformation(message, args);
            return string.Format(message, args);
        }

        /// <summary>
        /// This assumes that the caller will take care of any SSLException, and that IgnoreSSLException is already set to true.
        /// Note that this will Start VimClient every time, and on success will close the connection.
        /// </summary>
        internal CAVimClientResult ExecuteOperation(Func<CAVimCacheItem, CAVimClientResult> operation)
        {
            // All public queries funnel through here; the operation runs only inside the helper,
            // which also receives this client, and whatever the helper returns is passed back
            // unchanged.
            return CAVimExecutionHelper.Execute(this, operation);
        }

        public CAVimClientResult GetDataStores(string datacenter, string cluster)
        {
            return ExecuteOperation((c) =>
            {
                // An unknown datacenter gives a null MoRef, which makes InternalGetDataStores
                // return its "Cluster Not found" failure.
                ManagedObjectReference dcMoRef = GetDataCenterMoRef(c, datacenter);
                return InternalGetDataStores(datacenter, cluster, c, dcMoRef);
            });
        }

        private ManagedObjectReference GetDataCenterMoRef(CAVimCacheItem c, string datacenter)
        {
            // The null-conditional turns a missing datacenter into a null MoRef instead of an
            // exception; callers test for null.
            return c.GetDatacenter(datacenter)?.MoRef;
        }

        public CAVimClientResult GetDataStoreClusterDatastores(string datacenter, string cluster, string dsCluster)
        {
            return ExecuteOperation((c) =>
            {
                var dcMoRef = GetDataCenterMoRef(c, datacenter);
                // The datastore-cluster name goes into the filter as given, not anchored through
                // GetNameAsRegex as GetVMInfo and GetVMTemplate do.
                var nameValue = new NameValueCollection { { "name", dsCluster } };
                var dEntities = c.Client.FindEntityViews(typeof(StoragePod), dcMoRef, nameValue, null);
                if (dEntities == null) { return new CAVimClientResult(false, $"No DataStoreClusters found with name '{dsCluster}'."); }
                // The first matching storage pod's MoRef limits the result to datastores whose
                // parent is that pod.
                return InternalGetDataStores(datacenter, cluster, c, dcMoRef, dEntities[0].MoRef);
            });
        }

        /// <summary>
        /// Returns success with the accessible datastores in the datacenter that are mounted
        /// read-write on a host of the cluster, optionally limited to one storage pod. The list can
        /// be empty.
        /// </summary>
        private static CAVimClientResult InternalGetDataStores(string datacenter, string cluster, CAVimCacheItem c,
            ManagedObjectReference dcMoref, ManagedObjectReference dsClusterMoref = null)
        {
            // The cluster is resolved before any datastore query, so a bad datacenter or cluster
            // name fails early with the combined path in the message.
            var clusterMoRef = GetDataCenterClusterMoRef(c, dcMoref, cluster);
            if (clusterMoRef == null) { return CAVimClientResult.Get(null, false, $"Cluster Not found. Path: '{datacenter}/{cluster}'."); }
            // Server-side filter on summary.accessible, so unreachable datastores never reach
            // GetDataStoreInfo.
            var nameValue = new NameValueCollection { { "summary.accessible", "true" } };
            var parameters = new[] { "name", "host", "summary.capacity", "summary.freespace", "summary.uncommitted" };
            var dEntities = c.Client.FindEntityViews(typeof(Datastore), dcMoref, nameValue, null);
            // Lists the hosts under the cluster MoRef; their MoRefs are the visibility set
            // GetDataStoreInfo checks against.
            var cEntities = c.Client.FindEntityViews(typeof(HostSystem), clusterMoRef);
            // A null host list becomes empty, so every datastore then fails the visibility check.
            var hosts = cEntities?.Select(h => (HostSystem)h).ToList() ?? new System.Collections.Generic.List<HostSystem>();
            // GetDataStoreInfo returns null for rejected datastores, and OfType drops those nulls.
            var dsi = dEntities?.Select(ds => GetDataStoreInfo(ds, hosts, dsClusterMoref)).OfType<VSphereDataStoreInfo>().ToList()
                ?? new System.Collections.Generic.List<VSphereDataStoreInfo>();
            return CAVimClientResult.Get(dsi);
        }

        /// <summary>
        /// Walks datacenter, then its "host" child, then the child named cluster. If that last step
        /// finds nothing, it falls back to the MoRef from c.GetDatastoreCluster(cluster). A null
        /// datacenter or missing host folder gives null.
        /// </summary>
        private static ManagedObjectReference GetDataCenterClusterMoRef(CAVimCacheItem c, ManagedObjectReference dcMoRef, string cluster)
        {
            if (dcMoRef == null) { return null; }
            var hostRef = c.SI.FindChild(dcMoRef, "host");
            if (hostRef == null) { return null; }
            var clusterMoref = c.SI.FindChild(hostRef, cluster);
            if (clusterMoref == null) { clusterMoref = c.GetDatastoreCluster(cluster)?.MoRef; }
            return clusterMoref;
        }
        /// <summary>
        /// Returns null when the datastore belongs to another storage pod or is not mounted
        /// read-write on any cluster host; otherwise reports capacity and free sizes.
        /// </summary>
        private static VSphereDataStoreInfo GetDataStoreInfo(EntityViewBase v, System.Collections.Generic.List<HostSystem> clusterHosts,
            ManagedObjectReference dsClusterMoref)
        {
            // if dsClusterMoref has value then it is tenant provisioning flow. Example input: PROD01
            // else infra flow. Example input: all
            var ds = (Datastore)v;
            // Pod membership is decided by comparing only the MoRef Value strings of the parent
            // and the pod.
            if (dsClusterMoref != null && ds.Parent.Value != dsClusterMoref.Value) { return null; }

            // Any datastore is visible in this host/cluster i.e. one source for dsh as no duplicate names of datastores exist in a given cluster
            bool dsBasedOnHostVisibility = ds.Host.Where(h => h.MountInfo != null && h.MountInfo.AccessMode == "readWrite")
                .Any(h => clusterHosts.Select(ch => ch.MoRef).Contains(h.Key));
            // A datastore seen only by hosts outside the cluster, or only mounted read-only, is
            // dropped here.
            if (!dsBasedOnHostVisibility) { return null; }

            var s = ds.Summary;
            long totalCapacity = s.Capacity;
            long usedSpace = s.Capacity - s.FreeSpace;
            // Actual free is capacity minus used minus uncommitted, with a null uncommitted
            // counting as 0. For example, capacity 1000, free 400 and uncommitted 150 in 1024³
            // units give 1000 − (600 + 150) = 250. The result goes negative when uncommitted
            // exceeds free.
            long actualFreeSpace = ConvertKBToGB(totalCapacity - (usedSpace + s.Uncommitted.GetValueOrDefault()));
            long freeSpace = ConvertKBToGB(s.FreeSpace);
            return new VSphereDataStoreInfo
            {
                Name = ds.Name,
                CapacityGB = ConvertKBToGB(s.Capacity),
                ActualFreeSpaceGB = actualFreeSpace,
                FreeSpaceGB = freeSpace
            };
        }

        private static long ConvertKBToGB(long value)
        {
            // Integer-divides by 1024 three times (1073741824 in all) and truncates. For example,
            // 5368709120 gives 5 and 1073741823 gives 0.
            return value / 1024 / 1024 / 1024;
        }

        /// <summary>
        /// Adds standard networks directly and groups distributed port groups by their switch.
        /// Then, per switch, it appends uplink port groups and the remaining named port groups. Any
        /// exception becomes an error result.
        /// </summary>
        public CAVimClientResult GetNetworks(string datacenter)
        {
            return ExecuteOperation((c) =>
            {
                try
                {
                    var startDate = DateTime.Now;
                    var networksInfo = new System.Collections.Generic.List<VSphereNetworkInfo>();
                    var dcMoRef = GetDataCenterMoRef(c, datacenter);
                    if (dcMoRef == null) { return CAVimClientResult.Get(null, false, $"GetNetworks: Datacenter '{datacenter}' Not Found."); }
                    var netEntities = c.Client.FindEntityViews(typeof(Network), dcMoRef);
                    // No networks in the datacenter is a success with an empty list, not an error.
                    if (netEntities == null) { return CAVimClientResult.Get(networksInfo); }
                    // Groups port groups by the switch MoRef taken from each group's config; the
                    // switch loop below looks them up by each switch's own MoRef.
                    var dvPortGroups = new System.Collections.Generic.Dictionary<ManagedObjectReference,
                        System.Collections.Generic.List<DistributedVirtualPortgroup>>();
                    foreach (var nv in netEntities)
                    {
                        var n = (Network)nv;
                        // An exact type comparison, so subclasses do not take this branch; Network
                        // subtypes other than DistributedVirtualPortgroup match neither branch and
                        // are skipped.
                        if (n.GetType() == typeof(Network)) //Standard Switch Network Type
                        {
                            // A standard-switch network reports its own name as the switch name.
                            var networkName = n.Name;
                            networksInfo.Add(new VSphereNetworkInfo
                            {
                                NetworkName = networkName,
                                Type = "Standard Switch",
                                VirtualSwitchName = networkName
                            });
                        }
                        else if (n.GetType() == typeof(DistributedVirtualPortgroup))
                        {
                            var pg = (DistributedVirtualPortgroup)nv;
                            var dvs = pg.Config.DistributedVirtualSwitch;
                            if (dvPortGroups.ContainsKey(dvs)) { dvPortGroups[dvs].Add(pg); }
                            else { dvPortGroups.Add(dvs, new System.Collections.Generic.List<DistributedVirtualPortgroup> { pg }); }
                        }
                    }
                    // Fetches only the switch name, its uplink port-group references and the
                    // port-group names, to keep the query small.
                    var parameters = new[] { "name", "config.uplinkPortgroup", "summary.portgroupName" };
                    var dvswitches = c.Client.FindEntityViews(typeof(DistributedVirtualSwitch), dcMoRef, null, parameters);

                    // Without distributed switches, the result holds only the standard networks
                    // gathered so far.
                    if (dvswitches == null) { return CAVimClientResult.Get(networksInfo); }
                    foreach (var d in dvswitches)
                    {
                        // The port groups collected above for this switch are what
                        // GetDVSPortGroups filters against the switch's uplinks.
                        var dvSwitchPortGroups = dvPortGroups[d.MoRef];
                        GetDVSPortGroups(c, networksInfo, d, dvSwitchPortGroups);
                    }

                    var endTime = DateTime.Now;
                    var diff = endTime - startDate;

                    EventLogLogger.LogInfo($"Total Networks count: {networksInfo.Count}");

                    return CAVimClientResult.Get(networksInfo);
                }
                catch (Exception ex)
                {
                    // Only the type name and message go into the returned error; the stack trace
                    // is written just to the event log.
                    var error = $"CA VMware VimClient Networks - Caught Exception :  Name : {ex.GetType().Name}\nMessage: {ex.Message}";
                    EventLogLogger.LogError($"{error}\nTrace:\n {ex.StackTrace}");
                    return CAVimClientResult.GetError(error);
                }
            });
        }

        /// <summary>
        /// Fetches each uplink port group's name and adds it with type "Uplink Portgroup". It then
        /// adds the switch's other port groups, skipping any whose name before the first ':' parses
        /// as a GUID.
        /// </summary>
        private static void GetDVSPortGroups(CAVimCacheItem c, System.Collections.Generic.List<VSphereNetworkInfo> networksInfo, EntityViewBase dvs,
            System.Collections.Generic.List<DistributedVirtualPortgroup> dvSwitchPortGroups)
        {
            var dvSwitch = (DistributedVirtualSwitch)dvs;
            var dvSwitchName = dvSwitch.Name;
            var upls = dvSwitch.Config.UplinkPortgroup;
            var uplNames = new System.Collections.Generic.List<string>();
            foreach (var p in upls)
            {
                // One GetView round trip per uplink, fetching only the name.
                var upl = (DistributedVirtualPortgroup)c.Client.GetView(p, new[] { "name" });
                uplNames.Add(upl.Name);
                var networkInfo = new VSphereNetworkInfo
                {
                    NetworkName = upl.Name,
                    Type = "Uplink Portgroup",
                    VirtualSwitchName = dvSwitchName
                };
                networksInfo.Add(networkInfo);
            }

            // Except compares names and also removes duplicate names, so two port groups sharing a
            // name produce one entry.
            var uplNamesToRemove = dvSwitchPortGroups.Select(pg => pg.Name).Except(uplNames).ToList();
            foreach (var uplName in uplNamesToRemove)
            {
                Guid g;
                // For example, "VM-Net" is not a GUID and is kept, while a name whose first ':'
                // segment is a GUID is left out.
                var isGuid = Guid.TryParse(uplName.Split(':')[0], out g);
                if (!isGuid)
                {
                    var networkInfo = new VSphereNetworkInfo
                    {
                        NetworkName = uplName,
                        Type = "Distributed Virtual Portgroup",
                        VirtualSwitchName = dvSwitchName
                    };
                    networksInfo.Add(networkInfo);
                }
            }
        }

        /// <summary>
        /// Lists distributed port groups in the datacenter whose names match namePattern, with port
        /// count, config version and switch name.
        /// </summary>
        public CAVimClientResult GetTenantNetworks(string datacenter, string subscriptionId, string namePattern)
        {
            return ExecuteOperation((c) =>
            {
                var startDate = DateTime.Now;

                var networksInfo = new System.Collections.Generic.List<VCenterVirtualNetworkOut>();
                var dcMoRef = GetDataCenterMoRef(c, datacenter);
                if (dcMoRef == null) { return CAVimClientResult.Get(null, false, $"GetTenantNetworks: Datacenter '{datacenter}' Not Found."); }
                // namePattern goes into the filter as supplied, so the caller controls any pattern
                // syntax.
                var nameValue = new NameValueCollection { { "name", namePattern } };
                var parameters = new[]
                {
                    "name",
                    "config.configVersion",
                    "config.numPorts",
                    "config.distributedVirtualSwitch"
                };

                // Only the four listed properties are loaded; the switch name needs the extra
                // lookup below.
                var pgEntities = c.Client.FindEntityViews(typeof(DistributedVirtualPortgroup), dcMoRef, nameValue, parameters);
                if (pgEntities == null) { return CAVimClientResult.Get(networksInfo); }
                foreach (var p in pgEntities)
                {
                    var pg = (DistributedVirtualPortgroup)p;
                    var portGroupName = pg.Name;
                    var configVersion = pg.Config.ConfigVersion;
                    var numPorts = pg.Config.NumPorts;

                    var vdsMoRef = pg.Config.DistributedVirtualSwitch;
                    // A separate GetView per port group is needed because the port group holds
                    // only the switch's MoRef.
                    var vds = (DistributedVirtualSwitch)c.Client.GetView(vdsMoRef, new[] { "name" });
                    var networkInfo = new VCenterVirtualNetworkOut
                    {
                        NetworkName = portGroupName,
                        NetworkType = "Distributed Virtual Portgroup",
                        NumPorts = numPorts,
                        ConfigVersion = configVersion,
                        VirtualSwitchName = vds.Name
                    };
                    networksInfo.Add(networkInfo);
                }

                var endTime = DateTime.Now;
                var diff = endTime - startDate;

                return CAVimClientResult.Get(networksInfo);
            });
        }

        public CAVimClientResult GetDVSwitches(string datacenter)
        {
            return ExecuteOperation((c) =>
            {
                var startDate = DateTime.Now;

                var dvSwitchInfos = new System.Collections.Generic.List<VSphereDVSwitchInfo>();
                var dcMoRef = GetDataCenterMoRef(c, datacenter);
                if (dcMoRef == null) { return CAVimClientResult.Get(null, false, $"GetDVSwitches: Datacenter '{datacenter}' Not Found."); }
                var parameters = new[] { "name" };
                var dvswitches = c.Client.FindEntityViews(typeof(DistributedVirtualSwitch), dcMoRef, null, parameters);
                // No switches is returned as an error here, whereas GetNetworks treats the same
                // case as an empty success.
                if (dvswitches == null) { return CAVimClientResult.GetError($"No Virtual Switches found in {datacenter}"); }
                foreach (var vs in dvswitches)
                {
                    var dvSwitchName = ((DistributedVirtualSwitch)vs).Name;
                    dvSwitchInfos.Add(new VSphereDVSwitchInfo { DVSwitchName = dvSwitchName });
                }

                var endTime = DateTime.Now;
                var diff = endTime - startDate;

                return CAVimClientResult.Get(dvSwitchInfos);
            });
        }

        /// <summary>
        /// Searches the whole inventory (null root) for VMs whose name equals vmName exactly and
        /// returns their names; no match gives an empty list.
        /// </summary>
        public CAVimClientResult GetVMInfo(string vmName)
        {
            return ExecuteOperation((c) =>
            {
                var nameValue = new NameValueCollection();
                // The anchored, escaped pattern means "web" matches only "web", not "web01".
                nameValue.Add("name", GetNameAsRegex(vmName));

                var vmEntities = c.Client.FindEntityViews(typeof(VirtualMachine), null, nameValue, null);
                var vmsInfo = vmEntities?.Select(v => GetVMInfo(v, c.Client)).ToList() ?? new System.Collections.Generic.List<string>();
                return CAVimClientResult.Get(vmsInfo);
            });
        }

        private static string GetVMInfo(EntityViewBase v, VimClient c)
        {
            var vm = (VirtualMachine)v;
            return vm.Name;
        }

        public CAVimClientResult IsVMPresentInFolder(string datacenterName, string folderName, string rootFolderPath, string vmName)
        {
            return ExecuteOperation((c) =>
            {
                // For example, datacenter "DC1", root "Tenants", folder "T1" and VM "vm1" give
                // "/DC1/vm/Tenants/T1/vm1".
                string path = $"/{datacenterName}/vm/{folderName}/{vmName}";
                if (!string.IsNullOrEmpty(rootFolderPath))
                {
                    path = $"/{datacenterName}/vm/{rootFolderPath}/{folderName}/{vmName}";
                }

                // A null result from the inventory-path lookup sends the search to the
                // child-by-child walk below.
                var vmMoref = c.SI.FindByInventoryPath(path);
                if (vmMoref == null)
                {
                    vmMoref = GetVmMoRefByDatacenterChildFolderPaths(c, datacenterName, folderName, rootFolderPath, vmName);
                }

                return IsVMFound(vmMoref, path);
            });
        }

        private ManagedObjectReference GetVmMoRefByDatacenterChildFolderPaths(CAVimCacheItem c, string datacenterName, string folderName, string rootFolderPath, string vmName)
        {
            var si = c.SI;
            // The same segments without the datacenter, because the walk starts from the
            // datacenter's MoRef.
            string path = $"vm/{folderName}/{vmName}";
            if (!string.IsNullOrEmpty(rootFolderPath))
            {
                path = $"vm/{rootFolderPath}/{folderName}/{vmName}";
            }
            return GetDatacenterChildEntityMoRefUsingPath(c, datacenterName, path);
        }

        /// <summary>
        /// Splits path on '/' and calls FindChild once per token, starting at the datacenter. It
        /// returns null at the first missing step. For example, "vm/Tenants/T1/vm1" takes four
        /// lookups, and a rootFolderPath containing '/' simply adds more tokens.
        /// </summary>
        private ManagedObjectReference GetDatacenterChildEntityMoRefUsingPath(CAVimCacheItem c, string datacenterName, string path)
        {
            var si = c.SI;
            var parentRef = c.GetDatacenter(datacenterName).MoRef;
            var pathTokens = path.Split('/');
            foreach (var pathToken in pathTokens)
            {
                var childRef = si.FindChild(parentRef, pathToken);
                if (childRef == null)
                {
                    return null;
                }

                parentRef = childRef;
            }

            return parentRef;
        }

        public CAVimClientResult IsVMPresentInRP(string datacenterName, string clusterName, string rpName, string vmName)
        {
            return ExecuteOperation((c) =>
            {
                // The VM is looked up under the cluster's "Resources" pool and then the named
                // pool, for example "/DC1/host/C1/Resources/RP1/vm1".
                string path = $"/{datacenterName}/host/{clusterName}/Resources/{rpName}/{vmName}";
                ManagedObjectReference pathBasedVmMoRef = c.SI.FindByInventoryPath(path);
                if (pathBasedVmMoRef == null)
                {
                    // After the fallback, path holds the relative form, so that form is what the
                    // result message reports.
                    path = $"host/{clusterName}/Resources/{rpName}/{vmName}";
                    pathBasedVmMoRef = GetDatacenterChildEntityMoRefUsingPath(c, datacenterName, path);
                }

                return IsVMFound(pathBasedVmMoRef, path);
            });
        }

        public CAVimClientResult IsVMPresent(string datacenterName, string clusterName, string rpName, string vmUniqueId)
        {
            return ExecuteOperation((c) =>
            {
                // Uses the third ':'-separated segment as the VM's MoRef value; for example,
                // "a:b:vm-42" gives "vm-42". An ID with fewer than three segments throws.
                string vmId = vmUniqueId.Split(':')[2];
                var vmReference = new ManagedObjectReference() { Type = "VirtualMachine", Value = vmId };
                var v = c.Client.GetView(vmReference, null); //If the VM doesn't exist, then this will raise an exception. So if flow comes past this statement, then the VM exists
                return IsVMFound(vmReference, $"{datacenterName}/{clusterName}/{rpName}/VM UniqueId: {vmUniqueId}");
            });
        }

        /// <summary>
        /// Reports found only when a MoRef exists and its Type equals "virtualmachine" ignoring
        /// case, so a folder or pool with the VM's name yields false. The result is a success in
        /// both cases, with found as its value.
        /// </summary>
        private static CAVimClientResult IsVMFound(ManagedObjectReference vmMoref, string path)
        {
            bool found = false;
            if (vmMoref != null)
            {
                found = "virtualmachine".Equals(vmMoref.Type, StringComparison.CurrentCultureIgnoreCase);
            }

            return CAVimClientResult.Get(found, true, $"Check for VM via VimClient Completed. IsFound: '{found}'. Path: '{path}'");
        }

        public CAVimClientResult IsVMPresentInFolder2(string datacenterName, string folderName, string vmName)
        {
            return ExecuteOperation((c) =>
            {
                // Resolves the tenant folder through the cache item and then needs only one
                // FindChild for the VM name; a missing folder simply reports not found.
                var folderRef = c.GetCATenantFolderMoRef(datacenterName, folderName);
                bool found = false;
                if (folderRef != null)
                {
                    var vmRefInFolder = c.SI.FindChild(folderRef, vmName);
                    if (vmRefInFolder != null)
                    {
                        found = "virtualmachine".Equals(vmRefInFolder.Type, StringComparison.CurrentCultureIgnoreCase);
                    }
                }
                return CAVimClientResult.Get(found, true, "");
            });
        }

        private static string GetNameAsRegex(string name)
        {
            // Regex.Escape makes characters such as '.', '(' or '+' in names match literally, and
            // the anchors force a whole-name match.
            return "^" + Regex.Escape(name) + "$";
        }


        public CAVimClientResult GetVMTemplates(string datacenter)
        {
            return ExecuteOperation(c =>
            {
                var dcMoRef = GetDataCenterMoRef(c, datacenter);
                if (dcMoRef == null) { return CAVimClientResult.Get(null, false, $"GetVMTemplates: Datacenter '{datacenter}' Not Found."); }
                // Server-side filter keeps only VMs marked as templates.
                var nameValue = new NameValueCollection { { "summary.config.template", "true" } };
                var parameters = new[] { "name", "summary.config.guestFullName", "summary.config.numEthernetCards", "config.hardware.device" };

                var vmEntities = c.Client.FindEntityViews(typeof(VirtualMachine), dcMoRef, nameValue, parameters);
                // A null entity list is reported as an error suggesting a retry, not as an empty
                // list.
                if (vmEntities == null) { return CAVimClientResult.GetError($"No VM Templates retrieved from Datacenter '{datacenter}' at this time. Please try again."); }
                // Templates lacking a device list or summary config come back null from
                // GetVMTemplateInfo and are dropped here.
                var templates = vmEntities.Select(GetVMTemplateInfo).Where(v => v != null).ToList();
                return CAVimClientResult.Get(templates);
            });
        }

        /// <summary>
        /// Returns null for a null entity, a missing device list or a missing summary config,
        /// logging the last two. Otherwise it builds the template info with disk size, NIC count
        /// and platform.
        /// </summary>
        private static VSphereTemplateInfo GetVMTemplateInfo(EntityViewBase v)
        {
            if (v == null) { return null; }
            var vm = (VirtualMachine)v;
            var Devices = vm.Config?.Hardware?.Device;
            if (Devices == null) { EventLogLogger.LogInfo($"Unable to fetch '{vm?.Name}' template values from Hardware Devices"); return null; }
            // Sums CapacityInKB over devices whose exact type is VirtualDisk, read through
            // reflection, then divides by 1024 twice. For example, 41943040 + 20971520 KB gives
            // 60.
            var totalHardDiskSizeInGB = Devices.Where(d => d.GetType() == typeof(VirtualDisk)).Select(d => (long)d.GetType().GetProperty("CapacityInKB").GetValue(d)).Sum() / 1024 / 1024;
            if (vm.Summary?.Config == null) { EventLogLogger.LogInfo($"Unable to fetch '{vm?.Name}' template values from Summary Configs"); return null; }
            var guestFullName = vm.Summary.Config.GuestFullName;
            var vmPlatform = GetVMPlatform(guestFullName);
            var NICs = vm.Summary.Config.NumEthernetCards.GetValueOrDefault();

            return new VSphereTemplateInfo
            {
                TemplateName = vm.Name,
                GuestFullName = guestFullName,
                VMPlatform = vmPlatform,
                NumNicCards = NICs,
                TotalHardDiskSizeGB = totalHardDiskSizeInGB
            };
        }

        /// <summary>
        /// "windows" is tested first, then "linux" or "centos", without regard to case. For
        /// example, "Microsoft Windows Server 2019 (64-bit)" gives Windows, "CentOS 7 (64-bit)"
        /// gives Linux, and "FreeBSD" or an empty name gives Unknown.
        /// </summary>
        private static string GetVMPlatform(string guestFullName)
        {
            if (string.IsNullOrWhiteSpace(guestFullName))
            {
                return "Unknown";
            }

            string guestFullNameTolower = guestFullName.ToLower(CultureInfo.InvariantCulture);

            if (guestFullNameTolower.Contains("windows"))
            {
                return "Windows";
            }

            if (guestFullNameTolower.Contains("linux") || guestFullNameTolower.Contains("centos"))
            {
                return "Linux";
            }

            return "Unknown";
        }

        public CAVimClientResult GetVMTemplate(string datacenter, string templateName)
        {
            return ExecuteOperation(c =>
            {
                var dcMoRef = GetDataCenterMoRef(c, datacenter);
                if (dcMoRef == null) { return CAVimClientResult.Get(null, false, $"GetVMTemplate: Datacenter '{datacenter}' Not Found."); }
                // Both filters must match: the exact escaped name and the template flag.
                var nameValue = new NameValueCollection { { "name", GetNameAsRegex(templateName) }, { "summary.config.template", "true" } };
                var parameters = new[] { "name", "config.hardware.device" };

                var vmEntities = c.Client.FindEntityViews(typeof(VirtualMachine), dcMoRef, nameValue, null);
                // SingleOrDefault throws when more than one template matches; no match gives null,
                // which GetVMTemplateInfo passes through as null.
                var template = GetVMTemplateInfo(vmEntities?.SingleOrDefault());
                if (template == null)
                {
                    var msg = $"'{templateName}' VM Template is either not properly configured or unavailable in the server or unable to retreive it from the server. Please contact administrator";
                    EventLogLogger.LogError(msg);
                    // This overload returns a failure result carrying the message; the same text
                    // also goes to the event log as an error.
                    return CAVimClientResult.Get(false, msg);
                }
                return CAVimClientResult.Get(template);
            });
        }
    }
}
