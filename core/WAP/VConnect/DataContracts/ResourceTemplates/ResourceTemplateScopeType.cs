/*
 * Scopes a resource template can carry, valued 0 to 1200 in steps of 100; UnKnown and UnSpecified
 * come last.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public enum ResourceTemplateScopeType
    {
        Unrestricted = 0,
        SelectedPlans = 100,
        TenantSubscription = 200,
        Global = 300,
        Tenant = 400,
        Private = 500,
        Subscription = 600,
        Admin = 700,
        Platform = 800,
        Group = 900,
        AllTenants = 1000,
        UnKnown = 1100,
        UnSpecified = 1200,
    }
}
