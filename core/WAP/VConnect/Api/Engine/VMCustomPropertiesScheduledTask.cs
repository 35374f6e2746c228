/*
 * Every ten minutes, reads the custom properties of provisioned VMs from each SpfVmCloud
 * connection and keeps them in a static cache keyed by VM config ID. Through the base class's
 * three-argument constructor, the processing timeout becomes ten times the interval, which is 100
 * minutes. For each connection enabled for provisioning, configs whose current and desired states
 * are both Created are sent to a script, and a successful result replaces each VM's cache entry.
 * GetFromCache is the read side and needs no instance.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud;
using SelbeLix.WAP.VConnect.Public;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;

namespace SelbeLix.WAP.VConnect.Api.Engine
{
    public class VMCustomPropertiesScheduledTask : VConnectScheduledTaskBase
    {
        private static readonly TimeSpan s_taskInterval = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Entries are only added or replaced here; each inner dictionary is fully built before it
        /// is stored and is not edited afterward.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<string, string>> dictionaryForCustomPropertiesKeyValue = new Dictionary<int, Dictionary<string, string>>(); // Key: VMConfigId, Value: CustomDictionaryObject

        /// <summary>
        /// The object used for syncronizing access to the custom properties dictionary.
        /// </summary>
        private static readonly object dictionarySync = new object();

        public VMCustomPropertiesScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory: repositoryFactory, name: "VM Custom Properties Scanner", interval: s_taskInterval)
        {
        }

        public override void DoProcess()
        {
            // Demo mode returns before the repository is opened, so nothing is cached and
            // GetFromCache hands back empty dictionaries.
            if (Utils.IsDemoMode)
            {
                // Nothing to be done in Demo mode.
                return;
            }

            using (IVConnectRepository context = _repositoryFactory.Create())
            {
                // Find all SpfVm Cloud Connections and get list of VM Custom Properties from each connection
                foreach (var sysCenterConnection in context.PlatformConnections.Where(x => x.IsEnabledForProvisioning && x.ConnectionType == ConnectionTypeEnum.SpfVmCloud).ToList())
                {
                    //Get List of VM Configs on this SpfVm Cloud Connection
                    List<VMConfigData> vmConfigList = context.VMConfigDatas.Where(w => w.ConnectionId == sysCenterConnection.ConnectionId &&
                                                                                               w.CurrentState == ResourceConfigState.Created &&
                                                                                               w.DesiredState == ResourceConfigState.Created).ToList();
                    VMsInfo vmsInfo = RetrieveUniqueVMInfo(vmConfigList);

                    //Get Custom Properties of the VMs from SpfVM Connection
                    if (vmsInfo.VMList.Count >= 1)
                    {
                        // Reached only when at least one config matched; a connection without any
                        // matching configs is skipped without running a script.
                        SpfVmCloudConnection spfVmCloudConnectionObject = new SpfVmCloudConnection(sysCenterConnection);

                        ExecutionTaskResult taskResult;

                        // Runs the script on the server that ServerInfoFactory returns and waits
                        // for an ExecutionTaskResult, from which the properties are later read as
                        // SpfVmsCustomPropertiesResult.
                        taskResult = SpfVmScriptExecutionHelper.ExecuteScriptOperation<SpfVmsCustomPropertiesResult>(new GetSpfVmsCustomProperties(vmsInfo, spfVmCloudConnectionObject), 
                                                                            ServerInfoFactory.GetInstance(_repositoryFactory).GetServerInfo());

                        // A failed connection is only logged: its VMs keep whatever properties
                        // were cached earlier, and the loop moves on to the next connection.
                        if (!taskResult.IsSuccess)
                        {
                            EventLogLogger.LogError("Exceptions Type string: Error Getting Custom Properties of VMs. ConnectionName: {0}. Exception occured while getting Custom Properties of VMs onto Virtual Machine Cloud UsingSystem Center: {1}", sysCenterConnection.ConnectionName, taskResult.Message);
                        }
                        else
                        {
                            FillDictionaryForCustomPropertiesKeyValue(taskResult);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Copies only each config's Id into a VMBasicInfo; the script reports properties back
        /// under that same VMConfigId. A null list yields a VMsInfo whose VMList is left as its
        /// constructor sets it.
        /// </summary>
        private VMsInfo RetrieveUniqueVMInfo(List<VMConfigData> vmConfigList)
        {
            VMsInfo vmsInfo = new VMsInfo();
            if (vmConfigList == null)
            {
                return vmsInfo;
            }
            vmsInfo.VMList = vmConfigList.Select(vm => new VMBasicInfo()
            {
                VMConfigId = vm.Id
            }).ToList();
            return vmsInfo;
        }

        private void FillDictionaryForCustomPropertiesKeyValue(ExecutionTaskResult taskResult)
        {
            var scriptResult = taskResult.GetResult<SpfVmsCustomPropertiesResult>();
            // A result without Details changes nothing in the cache.
            if (scriptResult.Details != null)
            {
                foreach (VMCustomPropertiesInfo vm in scriptResult.Details)
                {
                    int vmConfigId = vm.VMConfigId;
                    Hashtable cpHashTable = vm.CustomProperties;
                    Dictionary<string, string> cpDictionary = new Dictionary<string, string>();
                    // Values are stored as strings; a null value in the hashtable is stored as an empty string.
                    foreach (string key in cpHashTable.Keys)
                    {
                        // The foreach casts each key to string, so a non-string key would throw an
                        // InvalidCastException.
                        cpDictionary.Add(key, Convert.ToString(cpHashTable[key]));
                    }

                    // The whole inner dictionary is swapped under the lock rather than merged, so
                    // a property that disappeared from the VM also disappears from the cache:
                    // {a:1, b:2} followed by a scan returning {a:3} leaves {a:3}.
                    lock (dictionarySync)
                    {
                        if (dictionaryForCustomPropertiesKeyValue.ContainsKey(vmConfigId))
                        {
                            dictionaryForCustomPropertiesKeyValue[vmConfigId] = cpDictionary;
                        }
                        else
                        {
                            dictionaryForCustomPropertiesKeyValue.Add(vmConfigId, cpDictionary);
                        }
                    }
                }
            }
        }

        public static Dictionary<string, string> GetFromCache(int vmConfigId)
        {
            lock (dictionarySync)
            {
                // Returns the stored dictionary itself; because the task replaces entries rather
                // than editing them, a dictionary a caller holds does not change later. An unknown
                // ID gets a new empty dictionary, never null.
                if (dictionaryForCustomPropertiesKeyValue.ContainsKey(vmConfigId))
                {
                    return dictionaryForCustomPropertiesKeyValue[vmConfigId];
                }
            }

            return new Dictionary<string, string>();
        }
    }
}
