/*
 * Lets a remote client pull usage records in batches ordered by event id. The client sends the
 * last id it received and gets the next batchSize records, each turned into a UsageRecord
 * contract. If the database settings fail validation, the result is null.
 */
using System;
using System.Linq;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class UsageController : VConnectCommonController
    {
        public UsageController()
            : base()
        {

        }

        [HttpGet]
        [ActionName("usage")]
        public UsageRecordList GetUsage(int batchSize, string lastID = "")
        {
            // Returning null rather than an empty list lets a caller tell an unset database from
            // "no new records".
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (VConnectDataContext repo = GetDataContext())
            {
                UsageRecordList list = new UsageRecordList();

                long lastEventId = 0;
                if (!string.IsNullOrWhiteSpace(lastID))
                {
                    // Non-numeric text throws FormatException; empty or whitespace leaves 0, which
                    // returns records with EventId above 0.
                    lastEventId = long.Parse(lastID);
                }

                // Ordering before Take makes paging stable: with lastID "100" and batchSize 50,
                // this returns the 50 lowest event ids above 100. The Include calls load the child
                // collections that are turned into dictionaries below.
                var records = repo.UsageRecords.Include("Resources").Include("Properties").Where(x => x.EventId > lastEventId)
                    .OrderBy(x => x.EventId).Take(batchSize).ToList();

                foreach (var d in records)
                {
                    list.Add(ConstructUsageRecord(d));
                }

                EventLogLogger.LogInfo("Usage characters has been fetched by remote client. {0}", list.Count);

                return list;
            }
        }

        private UsageRecord ConstructUsageRecord(UsageRecordData rd)
        {
            UsageRecord usageRecord = new UsageRecord
            {
                EventId = rd.EventId,
                ExternalRecordId = rd.ExternalRecordId,
                ResourceId = rd.ResourceId == null ? string.Empty : rd.ResourceId,
                ProviderName = SelbeLix.WAP.VConnect.Api.Service.AppConstants.SelbeLixIdentifier,
                ServiceType = rd.ServiceType,
                SubscriptionId = rd.SubscriptionId,
                StartTime = rd.StartTime,
                EndTime = rd.EndTime,
                Properties = rd.Properties.ToDictionary(p => p.Key, p => p.Value),
                Resources = rd.Resources.ToDictionary(r => r.Key, r => r.Value)
            };

            return usageRecord;
        }
    }
}
