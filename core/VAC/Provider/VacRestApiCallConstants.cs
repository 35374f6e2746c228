/*
 * Relative endpoint paths that VACRestClient appends after its "/v2" prefix to build request
 * addresses.
 */
namespace SelbeLix.VAC.Provider
{
   public static class VacRestApiCallConstants
    {
        public const string VacToken = "/token";

        public const string VacPlan = "/subscriptionPlans";

        public  const string VacTenant = "/tenants";
    }
}
