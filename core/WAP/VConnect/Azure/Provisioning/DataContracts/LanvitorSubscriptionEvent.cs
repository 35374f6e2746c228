/*
 * Data contract for a subscription event: ids, a name, status and type held as strings, an admin
 * flag, nullable trial-end and audit dates, and quota settings as a JSON string.
 */
using System;

namespace SelbeLix.WAP.VConnect.Azure.Provisioning.DataContracts
{
    public class LanvitorSubscriptionEvent
    {
        public Guid Id { get; set; }
        public string SubscriptionName { get; set; }
        public Guid OrgId { get; set; }
        public Guid OfferId { get; set; }
       public string StatusString { get; set;}
       public string SubscriptionTypeString { get; set; }
       public DateTime? TrialEndDate { get; set; }
       public bool IsAdminSubscription { get; set; }

       /// <summary>
       /// Nullable, so absent audit times stay null rather than taking a default date.
       /// </summary>
       public DateTime? Created { get; set;} 
       public DateTime? Updated { get; set; } 
       public string CreatedByUserId { get; set; }

        public string ServiceQuotaSettingsJson { get; set; }
    }
}
