namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using SelbeLix.WAP.Billing.Common.Contracts;

    /// <summary>
    /// User credits, read from the billing API: all users' credits for the admin, a user's own for
    /// the tenant.
    /// </summary>
    internal class UserCreditsProvider
    {
        public async Task<List<UserCreditsInfo>> ListUserCredits()
        {
            return await MainRpClientFactory.GetAdminClient().ListUserCredits().ConfigureAwait(false);
        }

        /// <summary>
        /// The user's credits in the given currency; null when the user has none in it.
        /// </summary>
        public async Task<UserCreditsInfo> GetUserCreditsById(string userId, string isoCurrencySymbol)
        {
            var credits = await ListUserCredits().ConfigureAwait(false);
            return credits.FirstOrDefault(c => string.Equals(c.UserId, userId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(c.ISOCurrencySymbol, isoCurrencySymbol, StringComparison.OrdinalIgnoreCase));
        }

        public async Task<List<UserCreditsInfo>> GetUserCredits(string subscriptionId, string userId)
        {
            return await MainRpClientFactory.GetTenantClient().GetUserCredits(subscriptionId, userId).ConfigureAwait(false);
        }
    }
}
