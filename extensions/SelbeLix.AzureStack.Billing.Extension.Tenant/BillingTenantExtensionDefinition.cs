/*
 * Defines the portal extension for MEF. It registers ExtensionCommonScripts as a pre-initialize
 * bundle, passes the ARM and billing API settings from ApplicationConfiguration to the client
 * through ExtensionConfiguration, and supplies the localized title.
 */
using Microsoft.Portal.ExtensionCommon;
using System.ComponentModel.Composition;
using Microsoft.Portal.Framework;
using Microsoft.Portal.Framework.ExtensionCore;
using System.Collections.Generic;
using SelbeLix.AzureStack.Billing.Extension.Tenant.Client;

namespace SelbeLix.AzureStack.Billing.Extension.Tenant
{
    [Export(typeof(ExtensionDefinition))]
    public class BillingTenantExtensionDefinition : ExtensionDefinition
    {
        /// <summary>
        /// MEF calls this constructor and passes in the exported ApplicationConfiguration.
        /// </summary>
        [ImportingConstructor]
        public BillingTenantExtensionDefinition(ApplicationConfiguration applicationConfiguration)
            : base("_generated/Manifest")
        {
            this.PreInitializeBundles = new List<IContentReferenceDescriptor>()
            {
                new ExtensionCommonScripts()
            };

            // The ARM endpoint is stored under two keys, so client code that reads either name
            // gets the same Uri; a setting that is null is stored as a null value rather than left
            // out.
            this.ExtensionConfiguration = new Dictionary<string, object>()
            {
                // Support legacy name
                { "armEndpoint", applicationConfiguration.ArmEndpointUri },
                { "armEndpointUri", applicationConfiguration.ArmEndpointUri },
                { "armApiVersion", applicationConfiguration.ArmApiVersion },
                { "billingRpApiVersion", applicationConfiguration.BillingRpApiVersion },
            };
        }

        public override string GetTitle(PortalRequestContext context)
        {
            return ClientResources.extensionName;
        }

        public override bool TraceAjaxErrors
        {
            get { return true; }
        }
    }
}
