/*
 * Choices offered when creating a user profile: the countries and the currency codes.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class CreateUserProfileOption
    {
        public IEnumerable<CountryOut> Countries { get; set; }

        public List<string> CurrencyCodes { get; set; }
    }
}
