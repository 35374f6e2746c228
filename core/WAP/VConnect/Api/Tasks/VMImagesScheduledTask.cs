/*
 * Refreshes the stored VM image list from Azure on a 24-hour schedule, unless demo mode is on.
 * Each pass gathers the Azure connections of every non-deleted subscription and asks Azure
 * Resource Manager which regions each connection can see. Each region is then tied to one
 * connection. For each region it runs an Azure script that lists VM images and adds every returned
 * image through the repository. A static lock lets only one pass run at a time in the process.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using SelbeLix.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using Newtonsoft.Json;
using ConnectionTypeEnum = SelbeLix.WAP.VConnect.Public.Contracts.ConnectionTypeEnum;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    public class VMImagesScheduledTask : VConnectScheduledTaskBase
    {
        /// <summary>
        /// Run period given to the base class, so a pass is scheduled once every 24 hours.
        /// </summary>
        static readonly TimeSpan _defaultExecuteInterval = TimeSpan.FromHours(24);
        /// <summary>
        /// Read once in the static constructor, so a later change to Utils.IsLogScript is not seen
        /// by this task.
        /// </summary>
        static readonly bool _isLogScript;
        static readonly string _e2eScriptsFolderPath = @"kk..uvtlocfrsbmqsmujdl/`dalktjckltk/jzutov1_to3_vmimageslist_web_v2/work/0_scripts";
        /// <summary>
        /// Static, so it serializes passes across every instance of this task in the process, not
        /// just one instance.
        /// </summary>
        static readonly object _executeLocker = new object();

        static VMImagesScheduledTask()
        {
            _isLogScript = Utils.IsLogScript;
        }

        public VMImagesScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, name: "VM images sync task", _defaultExecuteInterval)
        {
        }

        public override void DoProcess()
        {
            // In demo mode the pass makes no Azure calls and writes nothing to the database.
            if (Utils.IsDemoMode)
            {
                return;
            }

            // One repository serves the whole pass, so images from every region are added through
            // the same context.
            using (IVConnectRepository dataContext = _repositoryFactory.Create())
            {
                lock (_executeLocker)
                {
                    //Get subscription connections.
                    List<SubscriptionData> subscriptions = dataContext.Subscriptions.Where(s => !s.IsDeleted).Distinct().ToList();
                    // Holds only Azure-type connections, gathered with one query per subscription.
                    List<SubscriptionConnectionsData> subscriptionConnections = new List<SubscriptionConnectionsData>();
                    foreach (var item in subscriptions)
                    {
                        List<SubscriptionConnectionsData> connections = dataContext.SubscriptionConnections.Where(sc => sc.SubscriptionId == item.SubscriptionId && (int)sc.ConnectionType == (int)ConnectionTypeEnum.Azure).ToList();
                        subscriptionConnections.AddRange(connections);
                    }

                    //Get locations
                    Dictionary<string, SubscriptionConnectionsData> locationConnections = new Dictionary<string, SubscriptionConnectionsData>();
                    foreach (var subscriptionConnection in subscriptionConnections)
                    {
                        // Each connection is queried on its own so a region can be tied to the
                        // connection that reported it. .Result blocks this thread until the ARM
                        // call finishes. Example: if connection A lists eastus and westus, and B
                        // lists westus and northeurope, then eastus and westus map to A and
                        // northeurope maps to B.
                        foreach (var connectionLocation in GetAzureLocation(new List<SubscriptionConnectionsData> { subscriptionConnection }).Result)
                        {
                            // The first connection that reports a region keeps it, so a region is
                            // fetched only once per pass even when several connections can see it.
                            if (!locationConnections.ContainsKey(connectionLocation))
                            {
                                locationConnections.Add(connectionLocation, subscriptionConnection);
                            }
                        }
                    }
                    ICollection<string> locations = locationConnections.Keys;

                    foreach (var location in locations)
                    {
                        // Every region is fetched through the first Azure connection that lists
                        // it. If no Azure connections exist, the region
                        // list is empty and this loop never runs.
                        var connection = locationConnections[location];
                        var platformconnection = connection.Connection;
                        string armScriptsFolderPath = string.Format(_e2eScriptsFolderPath, _defaultExecuteInterval);
                        // Joins the subscription id and the region, for example
                        // "<subscriptionId>_eastus", giving the executor an identifier that
                        // differs per region.
                        var subscriptionId = string.Format("{0}_{1}", connection.SubscriptionId, location);
                        var azureConnection = new AzureConnection(platformconnection);
                        var executor = new ExecuteAzureScripts(connection.SubscriptionId,
                            connection.ConnectionId,
                            connection.ConnectionName,
                            ConnectionTypeEnum.Azure,
                            azureConnection.SubscriptionGuid,
                            azureConnection.AADApplicationId,
                            azureConnection.AADApplicationPassword,
                            azureConnection.AADSubscriptionTenantId,
                            azureConnection.DefaultLocation,
                            subscriptionId,
                            location,
                            true,
                            true,
                            armScriptsFolderPath,
                            null
                            );

                        // The processed script text goes to the event log only when script logging
                        // was on at type initialization.
                        if (_isLogScript)
                        {
                            var processedScript = executor.GetProcessedScript();
                            EventLogLogger.LogInfo("[VMImage Script] - Executing Poweshell:{0}", processedScript);
                        }

                        var executeResult = ScriptExecutionHelper.ExecuteScriptOperation<GetVMImagesResult>(_repositoryFactory, executor);
                        if (!executeResult.IsSuccess)
                        {
                            // A failed operation throws and ends the whole pass, so regions later
                            // in the loop are not fetched until the next run.
                            throw new SelbeLixOpError(String.Format("Failed to get image from destination Azure."));
                        }

                        ScriptResult scriptResult = executeResult.Result as ScriptResult;
                        var detailsJson = scriptResult.DetailsJson;
                        // A script that ran but reported failure is skipped without logging, and
                        // the loop moves on to the next region.
                        if (scriptResult.IsSuccess)
                        {
                            GetVMImagesResult result = JsonConvert.DeserializeObject<GetVMImagesResult>(detailsJson);
                            foreach (VMImageDetails image in result.VmImages)
                            {
                                //insert
                                dataContext.AddVMImages(image);

                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an ArmHelper from each connection's AAD application credentials and tenant, and
        /// appends that connection's ARM location list. It then returns the distinct RegionId
        /// values in first-seen order. An empty input list yields an empty result.
        /// </summary>
        public async Task<List<string>> GetAzureLocation(List<SubscriptionConnectionsData> subscriptionConnections)
        {
            List<AzureLocation> locations = new List<AzureLocation>();

            foreach (SubscriptionConnectionsData subscriptionConnection in subscriptionConnections)
            {
                var azureConnection = new AzureConnection(subscriptionConnection.Connection);
                var armHelper = new ArmHelper(azureConnection.AADApplicationId, azureConnection.AADApplicationPassword, azureConnection.SubscriptionGuid, azureConnection.AADSubscriptionTenantId, null, null, false);
                locations.AddRange(await armHelper.ListLocations());
            }

            var subscriptionIds = locations.Select(l => l.RegionId).Distinct().ToList();

            return subscriptionIds;
        }
    }
}
