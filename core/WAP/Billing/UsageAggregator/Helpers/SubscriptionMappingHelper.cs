/*
 * Registers an external subscription id through the subscription mapper repository in its own
 * database context, saving before disposing it.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;


namespace SelbeLix.WAP.Billing.UsageAggregator.Helpers
{
	public class SubscriptionMappingHelper
	{
		public static void AddExternalSubscriptionId(string subscriptionId, ISelbeLixBillingRepositoryFactory repoFactory)
		{
			using (var db = repoFactory.Create())
			{
				var repo = new SubscriptionMapperRepository(db);
				repo.AddExternalSubscriptionId(subscriptionId);
				db.SaveChanges();
			}
		}
	}
}
