/*
 * Adds the tenant Azure action messages to Resources: a missing subscription connection, a
 * source-type word and a general request failure.
 */
namespace SelbeLix.WAP.Common
{
    internal static partial class Resources
    {
        // Messages of the tenant's Azure resource actions (TenantController.AzureAndTemplateAsync).
        internal const string LookUpTenantUseConnectionError = "No subscription connection {0} was found for this tenant.";
        internal const string OperationQueueSourceTypeTemplate = "Template";
        /// <summary>
        /// {0} takes the failure text.
        /// </summary>
        internal const string TenantControllerError = "The tenant request failed: {0}";
    }
}
