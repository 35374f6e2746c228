/*
 * Reads the website snapshot stored on a discovered resource, checks its bindings and runtime
 * version, and writes the findings as one JSON report per resource. The repository context is held
 * only while reading the snapshot; the checks and the file write run after it is disposed. A
 * website with issues still returns success, and the message carries the issue count and the
 * report path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CompatCheckAndMigrate.DataContracts;
using Newtonsoft.Json;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;

namespace SelbeLix.WAP.VConnect.Platforms.WindowsServer.Operations
{
    /// <summary>
    /// Assesses a discovered IIS website for a move to a hosted web app (HTTP/HTTPS on ports 80 and
    /// 443, .NET 2.0 or later) and writes the report, as JSON named after the discovered resource,
    /// into the assessment folder.
    /// </summary>
    public class AssessIISWebsiteOp : ConnectionOperation
    {
        public const string assessmentRootPath = "AssessmentRootPath";

        public AssessIISWebsiteOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public long DiscoveredResourceId { get; set; }

        public string AssessmentRootPath { get; set; }

        public override OperationResult Execute()
        {
            IISWebsite website;
            using (var context = RepositoryFactory.Create())
            {
                // Expects compressed JSON of an IISWebsite, the form DiscoverIISWebsitesOp.Fill
                // writes; null data throws here, before any report is written.
                website = context.GetDiscoveredResourceData(DiscoveredResourceId)?.DeserializeJsonCompressed<IISWebsite>()
                          ?? throw new Exception($"Discovered resource {DiscoveredResourceId} has no website data.");
            }

            var issues = new List<string>();
            foreach (var binding in website.Bindings)
            {
                var protocol = binding.Split('/')[0];
                var port = binding.Substring(protocol.Length + 1).Split(':');
                if (protocol != "http" && protocol != "https")
                    issues.Add($"Binding '{binding}' uses the protocol '{protocol}'; only HTTP and HTTPS are served.");
                else if (port.Length > 1 && port[1] != "80" && port[1] != "443")
                    issues.Add($"Binding '{binding}' listens on port {port[1]}; only ports 80 and 443 are served.");
            }
            // Only versions starting with 'v1.' are flagged, e.g. 'v1.1'; 'v4.0', null and empty
            // all pass.
            if (website.ManagedRuntimeVersion != null && website.ManagedRuntimeVersion.StartsWith("v1."))
                issues.Add($"The application pool runs .NET {website.ManagedRuntimeVersion}; .NET 2.0 or later is needed.");

            Directory.CreateDirectory(AssessmentRootPath);
            // Named by resource id, e.g. 42.json, so assessing the same resource again overwrites
            // its earlier report.
            var reportPath = Path.Combine(AssessmentRootPath, DiscoveredResourceId + ".json");
            File.WriteAllText(reportPath, JsonConvert.SerializeObject(new
            {
                Website = website.Name,
                AssessedDate = DateTime.UtcNow,
                Compatible = issues.Count == 0,
                Issues = issues,
                Databases = website.Databases.ConvertAll(d => d.Name)
            }, Formatting.Indented));
            return OperationResult.GetSuccess($"Assessed IIS website '{website.Name}': {issues.Count} issues. Report: {reportPath}");
        }
    }
}
