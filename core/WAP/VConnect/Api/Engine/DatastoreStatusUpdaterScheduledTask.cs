/*
 * Polls each stored vSphere connection for its datastores and builds a shared cache of datastore
 * summaries, marking each entry as configured when its name appears in that connection's
 * comma-separated datastore list. Names configured on a connection but no longer reported by
 * vSphere are dropped from the connection, saved through the repository and logged as a warning.
 * The finished list replaces the static cache under a lock, and GetCachedData and UpdateCachedData
 * read and adjust that same cache under the same lock.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Microsoft.WindowsAzure.Management.Models;
using SimpleClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Engine
{
    public class DatastoreStatusUpdaterScheduledTask : VConnectScheduledTaskBase
    {
        /// <summary>
        /// Passed to the base constructor as the task interval: three minutes.
        /// </summary>
        private static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(180);

        public DatastoreStatusUpdaterScheduledTask(IVConnectRepositoryFactory repositoryFactory)
                    : base(repositoryFactory, nameof(DatastoreStatusUpdaterScheduledTask), DefaultInterval)
        {
        }

        /// <summary>
        /// Static, so every instance and every caller of the static methods share one cache;
        /// DoProcess swaps in a whole new list, while UpdateCachedData changes flags on the
        /// existing items.
        /// </summary>
        private static List<DataStoreSummaryInfo> fullVdcDataStoreList = new List<DataStoreSummaryInfo>();

        /// <summary>
        /// Holds the UTC time of the latest successful datastore query from any connection.
        /// </summary>
        private static DateTime lastUpdatedAt = DateTime.MinValue;

        /// <summary>
        /// Guards the swap of the cache in DoProcess and every read or flag change made by the
        /// static methods.
        /// </summary>
        private static readonly object dsUpdaterLockObj = new object();

        public override void DoProcess()
        {
            //do nothing in demo mode
            if(Utils.IsDemoMode)
            {
                return;
            }
            // Built locally and published only at the end, so readers never see a half-filled
            // list; a connection that fails or returns no success contributes nothing to the new
            // cache.
            List <DataStoreSummaryInfo> dataStoreList = new List<DataStoreSummaryInfo>();
            using (var repository = this._repositoryFactory.Create())
            {
                foreach (IVSphereConnectionData connectionInfo in repository.GetVSphereConnections())
                {
                    try
                    {
                        var result = new VSphereClient(connectionInfo, null, null, null, null).GetDataStores();
                        if (result.IsSuccess)
                        {
                            List <DataStoreSummaryInfo> dsList = result.GetResult<List<DataStoreSummaryInfo>>();
                            var datastoreNameList = new List<string>();
                            List <string> removedDs = null;
                            // A null or empty setting leaves the name list empty, so every
                            // datastore of this connection is marked not configured.
                            if (!string.IsNullOrEmpty(connectionInfo.Datastores))
                            {
                                datastoreNameList = connectionInfo.Datastores.Split(',').ToList<string>();
                            }

                            if (dsList != null)
                            {
                                //add new datastores to the list
                                foreach (DataStoreSummaryInfo dsInfo in dsList)
                                {
                                    // Names are de-duplicated across all connections: if
                                    // connections 1 and 2 both report "ds1", only connection 1's
                                    // entry is kept, carrying its id and configured flag.
                                    if (!dataStoreList.Exists(x => x.Name.Equals(dsInfo.Name)))
                                    {
                                        dsInfo.ConnectionName = connectionInfo.ConnectionName;
                                        dsInfo.ConnectionId = connectionInfo.ConnectionId;
                                        if (datastoreNameList.Exists(x => x.Equals(dsInfo.Name)))
                                        {
                                            dsInfo.IsConfigured = true;
                                        }
                                        else
                                        {
                                            dsInfo.IsConfigured = false;
                                        }
                                        dataStoreList.Add(dsInfo);
                                    }
                                }

                                //remove ds from connection
                                foreach (var connDs in datastoreNameList)
                                {
                                    // For example, with "ds1,ds2" configured and vSphere returning
                                    // only ds1, removedDs becomes [ds2] and the connection is
                                    // saved with "ds1".
                                    if (!dsList.Exists(x => x.Name == connDs))
                                    {
                                        if (removedDs == null)
                                        {
                                            removedDs = new List<string>();
                                        }
                                        removedDs.Add(connDs);
                                    }
                                }
                                if (removedDs != null)
                                {
                                    // Except also collapses any repeated names left in the
                                    // configured list.
                                    datastoreNameList = datastoreNameList.Except(removedDs).ToList();
                                    connectionInfo.Datastores = string.Join(",", datastoreNameList);
                                    repository.UpdateConnectionDatastores(connectionInfo);
                                    var removedDsString = string.Join(",", removedDs);
                                    EventLogLogger.LogWarning(string.Format("Datastore(s) {0} are removed from vSphere connection '{1}'.", removedDsString, connectionInfo.ConnectionName));
                                }
                            }
                            // Set only after a successful query, even if dsList was null.
                            lastUpdatedAt = DateTime.UtcNow;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure for one connection is traced and the loop moves on to the next
                        // connection.
                        Trace.TraceWarning("DatastoreStatusUpdaterScheduledTask.DoProcess() failed for connection '{0}': {1}", connectionInfo.HostServerUrl, ex);
                    }
                }
            }

            lock(dsUpdaterLockObj)
            {   
                fullVdcDataStoreList = dataStoreList;
            }
        }

        public static List<DataStoreSummaryInfo> GetCachedData(Query gridOptions = null)
        {
            lock (dsUpdaterLockObj)
            {
                // The filter is a case-sensitive substring match on the name and yields a new
                // list; with no filter the shared cache list itself is returned, outside the
                // lock's protection once the method exits.
                if (gridOptions != null && !string.IsNullOrEmpty(gridOptions.Filter))
                {
                    return fullVdcDataStoreList.Where(fvds => fvds.Name.Contains(gridOptions.Filter)).ToList();
                }
                return fullVdcDataStoreList;
            }
        }

        /// <summary>
        /// Re-applies a connection's configured names to the cached entries without querying
        /// vSphere: given "ds1" and connection 5, ds1 of connection 5 becomes configured and its
        /// other entries become unconfigured, while entries of other connections stay as they are.
        /// </summary>
        public static void UpdateCachedData(string connectionDatastoresString, int connectionId)
        {
            var newDatastoreNameList = new List<string>();
            if (!string.IsNullOrEmpty(connectionDatastoresString))
            {
                newDatastoreNameList = connectionDatastoresString.Split(',').ToList<string>();
            }

            lock (dsUpdaterLockObj)
            {                
                //for this connection only
                foreach (var ds in fullVdcDataStoreList.Where(di => di.ConnectionId == connectionId))
                {
                    if (newDatastoreNameList.Contains(ds.Name))
                    {
                        ds.IsConfigured = true;
                    }
                    else
                    {
                        ds.IsConfigured = false;
                    }
                }
                return;
            }
        }
    }
}
