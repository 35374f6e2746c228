/*
 * Picks resources (100) or services (200); no member is 0, so a default value matches neither.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public enum PopularResourcesOrServicesEnum
    {

        Resources = 100,
        Services = 200
    }
}
