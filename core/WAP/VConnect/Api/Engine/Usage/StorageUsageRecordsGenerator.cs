/*
 * Turns the storage usage of Data Domain connections into usage records for one fixed reporting
 * window. GetUsageRecords first collects the Data Domain connections of the given subscriptions
 * and groups the subscription ids by connection. It then calls GetDataDomainMTreeUsageRecords once
 * per connection and joins the results into one list. Failures are handled per connection: they
 * are logged, and that connection adds no records. The window set in the constructor is stamped on
 * every record produced.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Api.Engine.Usage
{
    public class StorageUsageRecordsGenerator
    {

        public DateTime TimeStart { get; private set; }
        public DateTime TimeEnd { get; private set; }

        public StorageUsageRecordsGenerator(DateTime timeStart, DateTime timeEnd)
        {
            this.TimeStart = timeStart;
            this.TimeEnd = timeEnd;
        }

        /// <summary>
        /// Returns an empty list when no subscription has a Data Domain connection. A connection
        /// whose lookup throws is left out rather than failing the whole call.
        /// </summary>
        public List<UsageRecordData> GetUsageRecords(IVConnectRepository context, List<SubscriptionData> subscriptions)
        {
            Dictionary<int, List<String>> connectionSubscriptionsDict = new Dictionary<int, List<string>>();
            List<UsageRecordData> ret;

            //Get list of unique dds connections
            foreach (var subscription in subscriptions)
            {
                var ddsConnections = context.GetSubscriptionConnectionInfos(subscription.SubscriptionId).Where(con => con.ConnectionType == ConnectionTypeEnum.DataDomain).ToList();

                foreach (var connection in ddsConnections)
                {
                    // This new list is kept only when the connection has not been seen before. For
                    // a known connection it is replaced by the stored list, which is then extended
                    // in place.
                    List<string> connectionSubscriptionList = new List<string>();

                    // A connection shared by several subscriptions gets one entry whose list holds
                    // all of them, so subscriptions A and B on connection 7 give 7 -> [A, B]. A
                    // subscription that lists the same connection twice appears twice in that
                    // list.
                    if (connectionSubscriptionsDict.ContainsKey(connection.ConnectionId))
                    {
                        connectionSubscriptionsDict.TryGetValue(connection.ConnectionId, out connectionSubscriptionList);
                        connectionSubscriptionList.Add(subscription.SubscriptionId);
                    }
                    else
                    {
                        connectionSubscriptionList.Add(subscription.SubscriptionId);
                        connectionSubscriptionsDict.Add(connection.ConnectionId, connectionSubscriptionList);
                    }
                }
            }

            var connectionIds = connectionSubscriptionsDict.Keys.ToList(); //All unique connectionIds for all the subscriptions.
            ret = new List<UsageRecordData>();

            //Get usage records for each connection id
            foreach (var connectionId in connectionIds)
            {
                List<string> subscriptionList = new List<string>();
                connectionSubscriptionsDict.TryGetValue(connectionId, out subscriptionList);

                // Catching the error for each connection separately means one failing connection
                // does not discard the records already gathered for the others.
                try
                {
                    var usageRecords = GetDataDomainMTreeUsageRecords(context, connectionId, subscriptionList);
                    ret.AddRange(usageRecords);
                }
                catch (Exception e)
                {
                    EventLogLogger.LogError("Exception while generating Storage usage records for Connection id: {0}\nException:\n{1}", connectionId, e.ToString());
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns an empty list when the manager reports no usage or the usage query throws.
        /// Errors raised while building the connection or the manager are not caught here; they
        /// reach GetUsageRecords, which logs them.
        /// </summary>
        public List<UsageRecordData> GetDataDomainMTreeUsageRecords(IVConnectRepository context, int connectionId, List<string> subscriptionsList)
        {
            List<UsageRecordData> records = new List<UsageRecordData>();

            var conn = new DataDomainConnection(context.GetPlatformConnection(connectionId));
            DataDomainManager ddManager = new DataDomainManager(conn);
            List<DataDomainUsageDetail> usages = new List<DataDomainUsageDetail>();

            try
            {
                // Reading .Result blocks the calling thread until the asynchronous query finishes.
                // A failure comes out as an exception from Result and is handled by the catch
                // below.
                usages = Task.Run(() => ddManager.GetAllDataDomainUsages(subscriptionsList)).Result;
                if (usages == null || usages.Count == 0)
                {
                    return records;
                }       
            }
            catch (Exception e)
            {
                EventLogLogger.LogError(string.Format(string.Format("Error while getting Storage Data usage details for connectionId {0}.\n\nDetails: {1}", connectionId, e.Message)));
                return records;
            }

            foreach (var usage in usages)
            {
                //Get usage resource.
                var resources = new List<UsageRecordResource>()
                {
                    new UsageRecordResource("TotalStorageSize",usage.TotalStorageSize.ToString())
                };

                //Get Properties
                var props = new List<UsageRecordProperty>()
                {
                    new UsageRecordProperty("TenantUnitName", usage.TenantUnitName),
                    new UsageRecordProperty("TenantUnitId", usage.TenantUnitId),
                    new UsageRecordProperty("TenantName", usage.TenantName),
                    new UsageRecordProperty("ConnectionId", connectionId.ToString()),
                    new UsageRecordProperty("Component", "Storage")
                };

                // For example, a TenantUnitId of "42" gives "S_42", which is used as both
                // ResourceId and ExternalRecordId.
                string resourceId = string.Format("S_{0}", usage.TenantUnitId);

                // One record is added per usage entry. Its SubscriptionId is the tenant unit name
                // from the usage detail, not one of the subscription ids passed in, and its times
                // come from the constructor window.
                records.Add(
                    new UsageRecordData()
                    {
                        ResourceId = resourceId,
                        SubscriptionId = usage.TenantUnitName,
                        ServiceType = "DataDomainStorage",
                        ExternalRecordId = resourceId,
                        StartTime = TimeStart,
                        EndTime = TimeEnd,
                        Properties = props,
                        Resources = resources
                    });
            }

            return records;
        }
    }
}
