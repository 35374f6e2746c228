/*
 * Maintains the table that maps external subscription ids to registered subscription ids. Adds are
 * keyed on ExternalSubscriptionId: an id not found gets a new row, while a found one has its
 * registered id overwritten rather than getting a second row. The existence check goes through
 * GetAllSubscriptionMappingOut, which loads every mapping and also queries the current month's
 * subscriptions, so each add reads the whole table. Changes are staged on the context and saved
 * elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class SubscriptionMapperRepository
    {
        private readonly BillingDbContext db;

        public SubscriptionMapperRepository(ISelbeLixBillingRepository db)
        {
            this.db = (BillingDbContext)db;
        }

        /// <summary>
        /// Acts as add-or-update: the registered id of an existing external id is replaced.
        /// </summary>
        public void AddSubscriptionMapping(SubscriptionMapperIn subMapIn)
        {
            if (!GetAllExternalSubscriptionIds().Contains(subMapIn.ExternalSubscriptionId))
            {
                var newData = new SubscriptionMapperData()
                {
                    ExternalSubscriptionId = subMapIn.ExternalSubscriptionId,
                    RegisteredSubscriptionId = subMapIn.RegisteredSubscriptionId
                };
                db.SubscriptionMapper.Add(newData);
            }
            else
            {
                // If several rows share the external id, only the first one found is updated.
                var existingSubMap = db.SubscriptionMapper.FirstOrDefault(sm => sm.ExternalSubscriptionId == subMapIn.ExternalSubscriptionId);
                existingSubMap.RegisteredSubscriptionId = subMapIn.RegisteredSubscriptionId;
            }
        }

        /// <summary>
        /// The row gets no registered id, so it is listed by GetUnmappedExternalSubscriptionIds; an
        /// existing row for the id is left untouched.
        /// </summary>
        public void AddExternalSubscriptionId(string externlSubscriptionId)
        {
            if (!GetAllExternalSubscriptionIds().Contains(externlSubscriptionId))
            {
                var newData = new SubscriptionMapperData()
                {
                    ExternalSubscriptionId = externlSubscriptionId
                };

                db.SubscriptionMapper.Add(newData);
            }
        }

        /// <summary>
        /// Looks the row up by its own Id, not by external id.
        /// </summary>
        public void UpdateRegisteredSubscriptionId(SubscriptionMapperIn subMapIn)
        {
            var existingSubMap = GetSubscriptionMapping(sm => sm.Id == subMapIn.Id).FirstOrDefault();
            existingSubMap.RegisteredSubscriptionId = subMapIn.RegisteredSubscriptionId;
        }

        public void DeleteSubscriptionMapping(int id)
        {
            var existingSubMap = db.SubscriptionMapper.FirstOrDefault(sm => sm.Id == id);
            db.SubscriptionMapper.Remove(existingSubMap);
        }

        /// <summary>
        /// Takes the first mapping for the external id.
        /// </summary>
        public string GetRegisteredSubscriptionId(string externalSubId)
        {
            var existingSubMap = GetSubscriptionMapping(sm => sm.ExternalSubscriptionId == externalSubId).FirstOrDefault();
            return existingSubMap.RegisteredSubscriptionId;
        }

        public List<string> GetAllExternalSubscriptionIds()
        {
            var idList = GetAllSubscriptionMappingOut().SubscriptionMappedDataList.Select(sm => sm.ExternalSubscriptionId).ToList();
            return idList;
        }

        public List<string> GetUnmappedExternalSubscriptionIds()
        {
            // A mapping counts as unmapped when IsNullOrEmpty holds for its registered id.
            var idList = GetAllSubscriptionMappingOut().SubscriptionMappedDataList.Where(sm => sm.RegisteredSubscriptionId.IsNullOrEmpty()).Select(sm => sm.ExternalSubscriptionId).ToList();
            return idList;
        }

        public List<EligibleRegisteredSubscriptionData> GetEligibleRegisteredSubscriptionIds()
        {
            DateTime currentTime = DateTime.UtcNow; 
            // Eligible ids are the subscriptions GetAllSubscriptionsForMonth returns for the
            // current UTC time, each paired with its admin id.
            var eligibleSubscription = db.GetAllSubscriptionsForMonth(currentTime, false).Select(s => new EligibleRegisteredSubscriptionData
            {
                EligibleRegisteredSubscriptionId = s.SubscriptionId,
                AdminId = s.AdminId
            }).ToList();

            return eligibleSubscription;
        }

        public Dictionary<string, string> GetAllSubscriptionMappingDictionary()
        {
            // ToDictionary throws ArgumentException if two rows share an external id, and throws
            // if any external id is null.
            return db.SubscriptionMapper.ToDictionary(x => x.ExternalSubscriptionId, x => x.RegisteredSubscriptionId);
        }

        public SubscriptionMapperOut GetAllSubscriptionMappingOut()
        {
            // Loads the whole mapping table into memory before mapping each row.
            var subMappedList = db.SubscriptionMapper.ToList();
            var subMappingOut = new List<SubscriptionMapper>();
            foreach (var subMap in subMappedList)
            {
                var subMapResult = new SubscriptionMapper();
                DataMapper.Map(subMap, subMapResult);
                subMappingOut.Add(subMapResult);
            }

            // Every call also queries the eligible subscriptions, even when callers use only the
            // mapping list.
            var eligibleRegisteredSubscriptions = GetEligibleRegisteredSubscriptionIds();

            var result = new SubscriptionMapperOut(subMappingOut, eligibleRegisteredSubscriptions);

            return result;
        }
        
        /// <summary>
        /// Returns the query unexecuted; it runs each time the result is enumerated.
        /// </summary>
        public IEnumerable<ISubscriptionMapperData> GetSubscriptionMapping(Expression<Func<ISubscriptionMapperData, bool>> filter)
        {
            return db.SubscriptionMapper.Where(filter);
        }
    }
}
