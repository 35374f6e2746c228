/*
 * Holds a snapshot of add-on rows from the billing database and compares it with a subscription's
 * add-on references, matching only on AddOnInstanceId. Callers narrow the rows first with
 * GetSubscriptionAddOnsNotMarkedDeleted. They then ask which references are new and which stored
 * rows no longer appear. A null reference list counts as empty, so every stored row is then
 * reported as deleted.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using Microsoft.WindowsAzure.Server.Management;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// A subscription's add-on rows in the billing database, compared by add-on instance with the
    /// add-ons WAP reports for it.
    /// </summary>
    internal class SubscriptionAddOnsInOurDb
    {
        private readonly List<ISubscriptionAddOnData> _addOns;

        public SubscriptionAddOnsInOurDb( IEnumerable<ISubscriptionAddOnData> addOns )
        {
            // The sequence is enumerated once here, so repeated comparisons do not query the rows
            // again.
            _addOns = addOns.ToList();
        }

        public SubscriptionAddOnsInOurDb GetSubscriptionAddOnsNotMarkedDeleted( string subscriptionId )
        {
            // The subscription id is matched with case-sensitive string equality, and rows flagged
            // deleted are left out.
            return new SubscriptionAddOnsInOurDb( _addOns.Where( a => a.SubscriptionId == subscriptionId && !a.IsDeleted ) );
        }

        public List<PlanAddOnReference> FindAddOnsAddedInWap( IList<PlanAddOnReference> addOnsInWap )
        {
            // References whose instance id matches no stored row are the ones added.
            return ( addOnsInWap ?? new List<PlanAddOnReference>() )
                .Where( w => !_addOns.Any( a => a.AddOnInstanceId == w.AddOnInstanceId ) ).ToList();
        }

        public List<ISubscriptionAddOnData> FindAddOnsDeletedInWap( IList<PlanAddOnReference> addOnsInWap )
        {
            var inWap = addOnsInWap ?? new List<PlanAddOnReference>();
            // Stored rows whose instance id matches no reference are the ones deleted.
            return _addOns.Where( a => !inWap.Any( w => w.AddOnInstanceId == a.AddOnInstanceId ) ).ToList();
        }
    }
}
