using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.AzureStack.ResourceProvider.Contracts;
using Microsoft.WindowsAzure.ResourceStack.Common;

namespace SelbeLix.AzureStack.Billing.RP.Web.Mappers
{
	/// <summary>
	/// Holds an admin and a tenant billing client supplied by the caller. It creates neither client
	/// itself.
	/// </summary>
	public sealed class BillingEntityMapper
	{
		/// <summary>
		/// The admin client
		/// </summary>
		private readonly SelbeLixBillingAdminClient adminClient;

		/// <summary>
		/// The tenant client
		/// </summary>
		private readonly SelbeLixBillingTenantClient tenantClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="BillingEntityMapper"/> class.
		/// </summary>
		/// <param name="adminClient">The admin client.</param>
		/// <param name="tenantClient">The tenant client.</param>
		public BillingEntityMapper(SelbeLixBillingAdminClient adminClient, SelbeLixBillingTenantClient tenantClient)
		{
			// The references are stored as given, with no null checks.
			this.adminClient = adminClient;
			this.tenantClient = tenantClient;
		}
	}
}
