/*
 * Builds a partial site configuration from whichever runtime and default document inputs are set
 * and sends it to the Arm helper, skipping the call when none are set. The .NET version is passed
 * as given, while Java, PHP and Python versions are cut to major.minor by ExtractVersion. An
 * unparsable version ends the operation with an error before any remote call.
 */
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using Microsoft.Azure.Management.WebSites.Models;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class UpdateWebSiteConfig : AzureOperationBase
    {
        public string SiteName { get; set; }
        public string ResourceGroupName { get; set; }
        public string NetFrameworkVersion { get; set; }
        public string JavaVersion { get; set; }
        public string PhpVersion { get; set; }
        public string PythonVersion { get; set; }
        public string DefaultDocuments { get; set; }

        public UpdateWebSiteConfig(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            SiteConfig siteConfig = new SiteConfig();
            if (!string.IsNullOrEmpty(NetFrameworkVersion))
            {
                siteConfig.NetFrameworkVersion = NetFrameworkVersion;
            }
            // Version parsing can throw ArgumentException, FormatException or OverflowException,
            // all caught below; e.g. "8" has one component and fails, and "1.8.0_202" fails on its
            // non-numeric part.
            try
            {
            if (!string.IsNullOrEmpty(JavaVersion))
            {
                siteConfig.JavaVersion = ExtractVersion(JavaVersion);
            }
            if (!string.IsNullOrEmpty(PhpVersion))
            {
                siteConfig.PhpVersion = ExtractVersion(PhpVersion);
            }
            if (!string.IsNullOrEmpty(PythonVersion))
            {
                siteConfig.PythonVersion = ExtractVersion(PythonVersion);
            }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
            {
                return OperationResult.GetCompletedWithError($"Invalid runtime version value: {ex.Message}");
            }
            if (!string.IsNullOrEmpty(DefaultDocuments))
            {
                // Split on commas without trimming, so "index.html, default.htm" yields
                // "index.html" and " default.htm".
                siteConfig.DefaultDocuments = DefaultDocuments.Split(',').ToList();
            }
            // Checks the same five inputs that filled siteConfig, so false means the config is
            // empty and the update is skipped with a success result.
            if (IsConfigValid())
            {
                var result = Arm.UpdateWebSiteConfig(ResourceGroupName, SiteName, siteConfig).Result;

                if (result != null)
                {
                    return OperationResult.GetSuccess($"Updated Website configuration for '{SiteName}' Successfully");
                }

                return OperationResult.GetCompletedWithError($"Website configuration update result returned nothing.");
            }
            else
            {
                return OperationResult.GetSuccess($"No configuration changes found. Update website configuration operation skipped.");
            }
        }

        /// <summary>
        /// ExtractVersion "10.0.9200" to "10.0"
        /// Extracts only "Major.Minor" version.
        /// </summary>
        /// <param name="fullVersion"></param>
        /// <returns></returns>
        private static string ExtractVersion(string fullVersion)
        {
            // Version needs two to four numeric components; e.g. "7.4.3" gives "7.4".
            var ver = new Version(fullVersion);
            return $"{ver.Major}.{ver.Minor}";
        }

        private bool IsConfigValid()
        {
            return !string.IsNullOrEmpty(NetFrameworkVersion) || 
                   !string.IsNullOrEmpty(JavaVersion) ||
                   !string.IsNullOrEmpty(PhpVersion) ||
                   !string.IsNullOrEmpty(PythonVersion) ||
                   !string.IsNullOrEmpty(DefaultDocuments);
        }
    }
}
