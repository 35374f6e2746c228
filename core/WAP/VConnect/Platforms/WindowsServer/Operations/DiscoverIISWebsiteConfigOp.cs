/*
 * Reads the stored resource and the live website list under one repository context, matches them
 * by name, and overwrites the resource's discovered fields through the same Fill that full
 * discovery uses. It throws when either the resource or the website is missing, before anything is
 * updated.
 */
using System;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Platforms.WindowsServer.Operations
{
    /// <summary>
    /// Reads one discovered IIS website's configuration again from its server and updates the
    /// discovered resource with it.
    /// </summary>
    public class DiscoverIISWebsiteConfigOp : ConnectionOperation
    {
        public DiscoverIISWebsiteConfigOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public long DiscoveredResourceId { get; set; }

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                var resource = context.GetDiscoveredResource(DiscoveredResourceId)
                               ?? throw new Exception($"Discovered resource {DiscoveredResourceId} was not found.");
                // The match is an exact, case-sensitive comparison with SourceUniqueId, which full
                // discovery sets to the website name; the first match wins.
                var website = DiscoverIISWebsitesOp.GetWebsites(context.GetPlatformConnection(PlatformConnectionId))
                                  .FirstOrDefault(w => w.Name == resource.SourceUniqueId)
                              ?? throw new Exception($"IIS website '{resource.SourceUniqueId}' was not found on its server.");
                DiscoverIISWebsitesOp.Fill(resource, website);
                context.UpdateDiscoveredResource(resource);
                return OperationResult.GetSuccess($"Discovered the configuration of IIS website '{website.Name}'.");
            }
        }
    }
}
