/*
 * Holds the extension's settings as properties marked ConfigurationSetting and exports itself
 * through MEF, so other parts can import it.
 */
using Microsoft.Portal.Framework;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace SelbeLix.AzureStack.Billing.Extension.Tenant
{
    [Export(typeof(ApplicationConfiguration))]
    public class ApplicationConfiguration : ConfigurationSettings
    {
        /// <summary>
        /// The container is built only for this lookup, so Instance is separate from exports of any
        /// other container, and GetExportedValue throws unless exactly one export matches.
        /// </summary>
        public static readonly ApplicationConfiguration Instance =
            (new CompositionContainer(new AssemblyCatalog(System.Reflection.Assembly.GetExecutingAssembly())))
                .GetExportedValue<ApplicationConfiguration>();

        [ConfigurationSetting]
        public bool IsDevelopmentMode { get; private set; }

        [ConfigurationSetting]
        public string CdnPrefix { get; private set; }

        [ConfigurationSetting]
        public Uri ArmEndpointUri { get; private set; }

        [ConfigurationSetting]
        public string ArmApiVersion { get; private set; }

        [ConfigurationSetting]
        public string BillingRpApiVersion { get; set; }
    }
}
