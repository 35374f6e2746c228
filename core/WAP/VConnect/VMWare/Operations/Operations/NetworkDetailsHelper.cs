/*
 * Builds per-adapter network settings for a VM from template parameters, then can fill in static
 * addresses from IP pools. Each requested network name is resolved first against networks stored
 * as JSON for the VM's connection, then by a live vSphere query. ConstructNetworkDetails must run
 * before AddStaticIPDetailsToNetworks, which reads the IpMode, IpPoolName, distributed-switch data
 * and network name it sets. Both go through the repository given to the constructor for connection
 * data, pool names and address allocation.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SimpleClient;
using SimpleClient.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Common;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.VMWare.Operations.Operations
{
    public class NetworkDetailsHelper
    {
        private readonly IVConnectOpsProviderRepository _dbFacade;
        public NetworkDetailsHelper(IVConnectOpsProviderRepository repository)
        {
            _dbFacade = repository;
        }
        public NetworkDetails ConstructNetworkDetails(ParameterValues templateParams, IVMConfigData vm)
        {
            var parmVals = templateParams.Values;
            // Counts every parameter whose name starts with the network-name prefix. For example,
            // suffixed names 1 and 2 give 2.
            var noOfNetworks = parmVals.Count(e => e.Name.StartsWith(Strings.pNetworkName));
            var networkDetails = new NetworkDetails();
            var nicSettings = networkDetails.NicSettings;
            // An exact unsuffixed name means a single adapter with an empty suffix. Otherwise
            // adapters are numbered 1..N, so suffixes must run from 1 without gaps. Names 1 and 3
            // give a count of 2, so suffix 2 is looked up, is not found, and throws.
            if (!parmVals.Exists(e => e.Name.Equals(Strings.pNetworkName)))
            {
                for (int i = 1; i <= noOfNetworks; i++)
                {
                    var nicSetting = CreateNetworkAdapterDetails(parmVals, i.ToString(), vm);
                    nicSettings.Add(nicSetting);
                }
            }
            else
            {
                var nicSetting = CreateNetworkAdapterDetails(parmVals, string.Empty, vm);
                nicSettings.Add(nicSetting);
            }

            // Runs only after the adapters are built, because they read these values. StartsWith
            // also strips the suffixed variants. The caller's parameter list is changed in place,
            // so later users of it no longer see network name, type or IP mode entries.
            foreach (var nfKey in new List<string> { Strings.pNetworkName, Strings.pNetworkType, Strings.pIpMode })
            {
                parmVals.RemoveAll(x => x.Name.StartsWith(nfKey));
            }
            return networkDetails;
        }
        /// <summary>
        /// The index is appended to each parameter key. An empty index reads the unsuffixed keys.
        /// </summary>
        private NetworkAdapterSettings CreateNetworkAdapterDetails(List<ParamVal> parmVals, string index, IVMConfigData vm)
        {
            var nameString = Strings.pNetworkName + index;
            var typeString = Strings.pNetworkType + index;
            var modeString = Strings.pIpMode + index; ;
            var ipPoolString = Strings.pIpPool + index;
            var nameParm = parmVals.FirstOrDefault(e => e.Name.Equals(nameString));
            var typeParm = parmVals.FirstOrDefault(e => e.Name.Equals(typeString));
            var modeParm = parmVals.FirstOrDefault(e => e.Name.Equals(modeString));
            var ipPoolParm = parmVals.FirstOrDefault(e => e.Name.Equals(ipPoolString));
            // Only the network name is required. Type, mode and pool each fall back to a default
            // or null below.
            if (nameParm == null)
            {
                throw new Exception("Cannot create VM without network");
            }
            var isDistributedSwitch = false;
            var distributedSwitchName = string.Empty;
            var networkName = nameParm.Value;
            // Uses the stored network list first, so the vSphere query is made only when the name
            // is not found there.
            var jsonNetworks = _dbFacade.GetConnectionNetworksJson(vm.ConnectionId, ConnectionTypeEnum.VCenter);
            VSphereNetworkInfo networkInfo = null;
            if (!string.IsNullOrEmpty(jsonNetworks))
            {
                // get saved networks from database. Note the latest not saved
                var networks = JsonConvert.DeserializeObject<List<VSphereNetworkInfo>>(jsonNetworks);
                if (networks != null)
                {
                    // Exact, case-sensitive match on the requested name.
                    networkInfo = networks.FirstOrDefault(e => e.NetworkName.Equals(networkName));
                }
            }

            // if network not found in the db, then get the latest from VC
            if (networkInfo == null)
            {
                networkInfo = GetNetworkInfoFromVc(vm, networkName);
            }
            // somehow if still not found from VC, then leave the network name as it is.
            // this will cause the deployment to fail during VM creation if it doesn't exist
            if (networkInfo != null)
            {
                // Keeps the requested name when the resolved entry carries no name.
                networkName = networkInfo.NetworkName ?? networkName;
                // Only this exact type string marks the adapter as a distributed switch. That flag
                // later changes how an IP pool is chosen.
                isDistributedSwitch = networkInfo.Type == "Distributed Virtual Portgroup";
                distributedSwitchName = networkInfo.VirtualSwitchName;
            }
            // Defaults to Strings.Dhcp when the mode is absent or empty, the default the IpMode parameter names.
            var ipMode = (modeParm != null && !string.IsNullOrEmpty(modeParm.Value)) ? modeParm.Value : Strings.Dhcp;
            var networkType = (typeParm != null && !string.IsNullOrEmpty(typeParm.Value)) ? typeParm.Value : Strings.networkAdapter;
            // A null pool name makes AddStaticIPDetailsToNetworks pick a pool by matching names.
            var ipPoolName = ipPoolParm == null ? null : ipPoolParm.Value;

            return new NetworkAdapterSettings
            {
                NetworkName = networkName,
                Type = networkType,
                IsDistributedSwitch = isDistributedSwitch,
                DistributedSwitchName = distributedSwitchName,
                IpMode = ipMode,
                IpPoolName = ipPoolName
            };
        }
        /// <summary>
        /// Returns null on an unsuccessful result instead of throwing. The caller then proceeds
        /// with the unresolved name.
        /// </summary>
        private VSphereNetworkInfo GetNetworkInfoFromVc(IVMConfigData vm, string networkName)
        {
            var vsphClient = new VSphereClient(_dbFacade.GetVSphereConnection(vm.ConnectionId), null, null, null, null);
            // The lookup filter is built from the VM's subscription id and the network name.
            var subName = string.Format(Strings.NetURIFilter, vm.SubscriptionId, networkName);
            VSphereClientResult result = vsphClient.GetNetwork(subName);
            if (!result.IsSuccess)
            {
                return null;
            }
            return result.GetResult<VSphereNetworkInfo>();
        }
        /// <summary>
        /// Returns false with opMessage at the first adapter that cannot get an address. Adapters
        /// handled before it keep the addresses already assigned. On success opMessage is null.
        /// </summary>
        public bool AddStaticIPDetailsToNetworks(NetworkDetails networkDetails, IVMConfigData vm, out string opMessage)
        {
            foreach (var networkAdapterSettings in networkDetails.NicSettings)
            {

                var ipMode = networkAdapterSettings.IpMode;
                // Only adapters whose mode equals Strings.StaticIPPool are given pool addresses here. All
                // other modes are left untouched.
                if (ipMode != null && ipMode.Equals(Strings.StaticIPPool))
                {
                    IIpAddressAssignmentInfo info = null;
                    var iPoolName = networkAdapterSettings.IpPoolName;
                    if (string.IsNullOrEmpty(iPoolName))
                    {
                        // Pool choice order: an explicit pool; for distributed switches a match on
                        // "switch\network", then the first pool containing "Default"; finally a
                        // match on the network name alone.
                        var poolNames = _dbFacade.GetIpPoolNames().ToList();
                        if (networkAdapterSettings.IsDistributedSwitch)
                        {
                            iPoolName = GetMatchingIpAddPool(poolNames, networkAdapterSettings.DistributedSwitchName + @"\" + networkAdapterSettings.NetworkName);
                            if (string.IsNullOrEmpty(iPoolName))
                            {
                                iPoolName = poolNames.FirstOrDefault(x => x.Contains("Default"));
                            }
                        }
                        if (string.IsNullOrEmpty(iPoolName))
                        {
                            iPoolName = GetMatchingIpAddPool(poolNames, networkAdapterSettings.NetworkName);
                        }
                    }
                    if (!string.IsNullOrEmpty(iPoolName))
                    {
                        info = _dbFacade.GetNextAvailableIp(vm, iPoolName);
                    }
                    if (info == null)
                    {
                        // The pool name in the message is null or empty when no pool matched.
                        opMessage = string.Format("Couldn't get Static Ip from the Ip Address Pool : {0}", iPoolName);
                        return false;
                    }
                    networkAdapterSettings.IpAddress = info.IpAddress;
                    networkAdapterSettings.SubnetMask = info.SubnetMask;
                    networkAdapterSettings.DefaultGateway = info.DefaultGateway;
                    networkAdapterSettings.AlternateGateway = info.AlternateGateway;
                    if (info.Dns != null)
                    {
                        // Comma-separated list with empty entries dropped, so "a,,b" yields two
                        // entries.
                        networkAdapterSettings.Dns = info.Dns.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    if (info.Wins != null)
                    {
                        networkAdapterSettings.Wins = info.Wins.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
            }
            opMessage = null;
            return true;
        }
        /// <summary>
        /// Three passes, each taking the first pool in list order: an exact match, then a pool name
        /// contained in the network name, then a pool name containing the network name. With
        /// network "Prod-Web" and pools ["Prod", "Prod-Web-Extra"], the second pass returns "Prod".
        /// </summary>
        private static string GetMatchingIpAddPool(List<string> poolNames, string networkName)
        {
            var poolName = poolNames.FirstOrDefault(x => x.Equals(networkName));
            if (string.IsNullOrEmpty(poolName))
            {
                poolName = poolNames.FirstOrDefault(x => networkName.Contains(x));
            }
            if (string.IsNullOrEmpty(poolName))
            {
                poolName = poolNames.FirstOrDefault(x => x.Contains(networkName));
            }
            return poolName;
        }
    }
}
