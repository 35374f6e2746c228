/*
 * Holds one format message for the service catalogue; {0} is placed inside the quotes.
 */
namespace SelbeLix.WAP.VConnect.Api.CatalogServiceResources
{
    /// <summary>Messages of the service catalogue's requests (TenantController.ServiceRequests).</summary>
    internal static class CatalogService
    {
        internal const string SERVICE_WITH_REQEST_MGMT_DEF_ID_ZERO_ERROR_FORMAT = "The service '{0}' needs approval, but no request management workflow definition is set for it.";
    }
}
