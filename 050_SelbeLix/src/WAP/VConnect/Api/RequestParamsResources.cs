namespace SelbeLix.WAP.Common
{
    internal static partial class Resources
    {
        /// <summary>Messages of the request parameter lookups (AdminTenantCommonController.8).</summary>
        internal static class Agent
        {
            internal const string NoDeploymentRequest = "No deployment request was found for this id.";
            internal const string NoVMConfigurationBasedOnId = "No VM configuration was found for this id.";
            internal const string NoDeploymentTemplateBasedonProduct = "No deployment template was found for the VM's template.";
            internal const string RetrievedDeploymentParamsFromDB = "The deployment parameters were read from the database.";
        }

        internal static class Tenant
        {
            internal const string ResourceTemplateNotAvailable = "The resource template of this request is not available.";
        }
    }
}
