/*
 * Chooses a vCenter datastore for a new VM and records that choice on the VM's config.
 * GetDataStoreName works out the space the VM needs, builds an ordered list of candidate datastore
 * names and fetches the live datastore list from vSphere. It then hands everything to
 * selectDataStore, which runs under a process-wide lock. Space already claimed by other VMs still
 * in creating state is subtracted from each datastore's free space, and the saved choice becomes
 * such a claim for later callers. Holding the lock while reading those claims and saving the new
 * one keeps two concurrent callers from counting the same free space.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelbeLix.VMware.VimClient;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Newtonsoft.Json;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.VMWare.Operations.Operations
{
    public class VCenterDataStoreHelper
    {
        /// <summary>
        /// Static, so it is shared by every caller in the process; it serializes datastore
        /// selection together with saving the reservation.
        /// </summary>
        private static readonly object _lock = new object();

        public static string GetDataStoreName(IVConnectOpsProviderRepository context, ParameterValues paramValues, IVSphereConnectionData connectionInfo,
            IVMConfigData vmDetails, string vmTemplateName = null, long totalHardDiskSize = 0)
        {
            var useRealFreeSpace = context.IsSelectDataStoreUsingRealFreeSpace();

            //get currently selected datastores from connection entity
            var datastores = new List<VSphereDataStoreInfo>();
            var selectedDataStores = new List<string>();
            var connection = CAVimClientFactory.GetClient(new VSphereConnectionInfo(connectionInfo));
            // When a template name is given, the template's total disk size replaces the
            // totalHardDiskSize argument, and a failed template lookup throws.
            if (!string.IsNullOrEmpty(vmTemplateName))
            {
                var tempalateResult = connection.GetVMTemplate(connectionInfo.Datacenter, vmTemplateName);
                if (!tempalateResult.IsSuccess)
                    throw new SelbeLixOpError(tempalateResult.Message);
                else
                    totalHardDiskSize = tempalateResult.GetResult<VSphereTemplateInfo>().TotalHardDiskSizeGB;
            }

            //get total disk size required by VM
            var vmStorageSize = GetTotalDiskSizeRequired(vmDetails, totalHardDiskSize);
            var dataStoreNames = context.GetVCenterConnectionDatastoresString(connectionInfo.ConnectionId, ConnectionTypeEnum.VCenter);

            // The subscription property holds a JSON array of names; a null subscription record or
            // a missing property yields an empty list.
            var required_datastore_names = context.GetSubscriptionConnectionData(vmDetails.SubscriptionId, vmDetails.ConnectionId, vmDetails.ConnectionType)?.GetCustomProperty(Constants.DataStoreCustomProperty);

            var list_required_datastore_name = string.IsNullOrEmpty(required_datastore_names) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(required_datastore_names);



            //select user defined datastore
            var userDefinedDataStore = paramValues.Values.Find(pv => pv.Name == Constants.TemplateParamNames.DATASTORE_ID);
            // Candidates are chosen by precedence: an explicit DATASTORE_ID parameter first, then
            // the subscription list if it is non-empty, then the connection's list. If none
            // applies, selectedDataStores stays empty, which means any datastore may be used.
            if (userDefinedDataStore != null && userDefinedDataStore.Value != null)
            {
                selectedDataStores.Add(userDefinedDataStore.Value);
            }
            else if (!string.IsNullOrEmpty(required_datastore_names) && list_required_datastore_name.Count() != 0)
            {
                selectedDataStores = JsonConvert.DeserializeObject<List<string>>(required_datastore_names);
            }
            else if (!string.IsNullOrEmpty(dataStoreNames))

            {
                // Names are split on commas without trimming, so "a, b" yields " b", which then
                // matches no datastore Name exactly.
                selectedDataStores = dataStoreNames.Split(',').ToList();
            }


            var cosName = paramValues.Values.Find(pv => pv.Name == Constants.TaskParameters.CloudOfferingServiceName)?.Value ?? string.Empty;

            // The datastore cluster named by the cloud offering service is queried only when no
            // names were selected and that parameter is present. Otherwise all datastores of the
            // datacenter's cluster are fetched.
            if (selectedDataStores.Count() == 0 && !string.IsNullOrEmpty(cosName))
            {
                var dataStoreResult = connection.GetDataStoreClusterDatastores(connectionInfo.Datacenter, connectionInfo.Cluster, cosName);
                if (!dataStoreResult.IsSuccess)
                    throw new SelbeLixOpError(dataStoreResult.Message);
                else
                    datastores = dataStoreResult.GetResult<List<VSphereDataStoreInfo>>();
            }
            else
            {


                var result = connection.GetDataStores(connectionInfo.Datacenter, connectionInfo.Cluster);
                if (!result.IsSuccess)
                    throw new SelbeLixOpError(result.Message);
                else
                    datastores = result.GetResult<List<VSphereDataStoreInfo>>();
            }

            // Sorting is by reported FreeSpaceGB, even when useRealFreeSpace is set. With no
            // selected names and datastores A=500 and B=300, A is tried first.
            var datastoreInformation = datastores.ToList().OrderByDescending(ds => ds.FreeSpaceGB);

            lock (_lock)
            {
                return selectDataStore(context, vmDetails, connection, datastoreInformation.ToList(), connectionInfo, selectedDataStores, vmStorageSize, useRealFreeSpace);
            }
        }

        /// <summary>
        /// Without selected names, it walks dataStoreInfo in sorted order; with names, it walks
        /// them in the given order and skips names that are not found. The first datastore with
        /// room wins, and it throws if none has room. The choice is stored as JSON in
        /// StorageDetailsCustomProperty, which GetDataStoreDiskInfoInCreatingState reads back for
        /// other VMs.
        /// </summary>
        private static string selectDataStore(IVConnectOpsProviderRepository context, IVMConfigData vmDetails, ICAVimClient connection,
            List<VSphereDataStoreInfo> dataStoreInfo,
            IVSphereConnectionData connectionInfo,
            List<string> selectedDataStores,
            long totalDiskSizeGB,
            bool useRealFreeSpace
        )
        {
            // to take into account, disk space used by the VMs in CreatingState but without datastores populated.
            Dictionary<string, long> diskInfoInCreatingState = GetDataStoreDiskInfoInCreatingState(context, vmDetails);
            VMStorageInfo dataStoreToUse = null;
            if (selectedDataStores.Count() == 0)
            {
                foreach (VSphereDataStoreInfo dsInfo in dataStoreInfo)
                {
                    if (HasEnoughDiskSpace(dsInfo, totalDiskSizeGB, diskInfoInCreatingState, useRealFreeSpace))
                    {
                        dataStoreToUse = GetVMStorageInfo(totalDiskSizeGB, dsInfo);
                        break;
                    }
                }
            }
            else
            {
                foreach (string dataStoreName in selectedDataStores)
                {
                    // The match on Name is exact and case-sensitive.
                    VSphereDataStoreInfo dsInfo = dataStoreInfo.FirstOrDefault(ds => ds.Name == dataStoreName);
                    if (dsInfo != null && HasEnoughDiskSpace(dsInfo, totalDiskSizeGB, diskInfoInCreatingState, useRealFreeSpace))
                    {
                        dataStoreToUse = GetVMStorageInfo(totalDiskSizeGB, dsInfo);
                        break;
                    }
                }
            }

            //if no datastores have enough space, we block VM creation process
            if (dataStoreToUse == null)
                throw new SelbeLixOpError(String.Format(Constants.ErrorMessages.NoEligibleDataStoreFound, totalDiskSizeGB));

            var storageInfo = Newtonsoft.Json.JsonConvert.SerializeObject(dataStoreToUse, Newtonsoft.Json.Formatting.Indented);
            vmDetails.SetCustomProperty(Constants.StorageDetailsCustomProperty, storageInfo);
            // Once saved, this reservation counts against the datastore for every later call while
            // this VM remains in creating status.
            context.SaveChanges();
            return dataStoreToUse.DataStoreName;
        }

        /// <summary>
        /// Sums RequiredDiskSizeGB per datastore name over VCenter VMs in creating status whose
        /// stored storage details have IsDataStoreSelected true. VMs without that property are
        /// ignored.
        /// </summary>
        private static Dictionary<string, long> GetDataStoreDiskInfoInCreatingState(IVConnectOpsProviderRepository context, IVMConfigData vmDetails)
        {
            Dictionary<string, long> dict = new Dictionary<string, long>();
            List<IVMConfigData> allVmsInCreatingState = context.GetVMConfigsInCreatingStatus(ConnectionTypeEnum.VCenter).ToList();
            // The current VM is excluded so that its own earlier reservation, if any, is not
            // subtracted from the space it is about to claim.
            allVmsInCreatingState.Remove(vmDetails); //remove current VM info as we dont require it now
            foreach (IVMConfigData vmInfo in allVmsInCreatingState)
            {
                var datastoreDetails = vmInfo.GetCustomProperty(Constants.StorageDetailsCustomProperty);
                if (datastoreDetails != null)
                {
                    //add to dictionary
                    var dataStoreAndDiskDetails = JsonConvert.DeserializeObject<VMStorageInfo>(datastoreDetails);
                    if (dataStoreAndDiskDetails.IsDataStoreSelected == true)
                    {
                        var dsName = dataStoreAndDiskDetails.DataStoreName;
                        if (dict.ContainsKey(dsName))
                        {
                            dict[dsName] += dataStoreAndDiskDetails.RequiredDiskSizeGB;
                        }
                        else
                        {
                            dict.Add(dsName, dataStoreAndDiskDetails.RequiredDiskSizeGB);
                        }
                    }
                }
            }
            return dict;
        }


        private static VMStorageInfo GetVMStorageInfo(long totalDiskSizeGB, VSphereDataStoreInfo dsInfo)
        {
            return new VMStorageInfo() { DataStoreName = dsInfo.Name, IsDataStoreSelected = true, RequiredDiskSizeGB = totalDiskSizeGB };
        }


        /// <summary>
        /// Adds memory in whole GB to the disk size. With 40 GB of disks and 4096 MB of memory, the
        /// result is 40 + 4 = 44; memory under 1024 MB adds 0 because of integer division.
        /// </summary>
        private static long GetTotalDiskSizeRequired(IVMConfigData vmDetails, long totalDiskSizeGB)
        {
            return totalDiskSizeGB + (vmDetails.ComputeInstance.MemoryMB / 1024);
        }

        private static bool HasEnoughDiskSpace(VSphereDataStoreInfo dsInfo, long spaceRequiredGB, Dictionary<string, long> diskSpaceReservedInCreatingState, bool useRealFreeSpace)
        {
            // To check if free space in datastore is greater than required storage space considering already reserved space.
            string dsName = dsInfo.Name;
            long spaceReservedInCreatingState = 0;
            if (diskSpaceReservedInCreatingState.ContainsKey(dsName))
            {
                spaceReservedInCreatingState = diskSpaceReservedInCreatingState[dsName];
            }
            // ActualFreeSpaceGB is used when useRealFreeSpace is set, otherwise FreeSpaceGB.
            long FreeSpaceWithoutReservation = (useRealFreeSpace ? dsInfo.ActualFreeSpaceGB : dsInfo.FreeSpaceGB) - spaceReservedInCreatingState;
            // The comparison is strict: with 100 GB free, 56 GB reserved and 44 GB required, 44 >
            // 44 is false, so the datastore is rejected.
            return FreeSpaceWithoutReservation > spaceRequiredGB;
        }

    }
}
