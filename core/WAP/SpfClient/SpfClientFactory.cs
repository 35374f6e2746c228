/*
 * Picks and builds an SPF client from a provider version, taken either from a stored connection or
 * passed in directly. Both overloads map the version's enum name to the 2012 or 2016 client's
 * Create method and return the result through the shared ICASpfClient interface.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.SpfClient
{
    public class SpfClientFactory
    {
        public static ICASpfClient GetSpfClient(SpfVmCloudConnection spfConnection)
        {
            // Matching is on the enum member's name, so an undefined numeric value becomes digits
            // and falls to the default branch.
            string versionStr = spfConnection.SpfProviderVersion.ToString();

            switch (versionStr)
            {
                case "Spf2012":
                // Unknown shares the 2012 branch, so it builds the same client as Spf2012 instead
                // of throwing.
                case "Unknown":
                    return SpfClient2012.SpfClient12.Create(spfConnection.SpfServerUrl,
                                                                spfConnection.SpfUserName,
                                                                spfConnection.SpfPassword,
                                                                spfConnection.SpfDomain);
                case "Spf2016":
                    return SpfClient2016.SpfClient16.Create(spfConnection.SpfServerUrl,
                                                                spfConnection.SpfUserName,
                                                                spfConnection.SpfPassword,
                                                                spfConnection.SpfDomain);
                // Any other version name throws here rather than returning null.
                default:
                    throw new SelbeLixOpError($"Error initializing SpfClient version '{versionStr}'");
            }
        }

        /// <summary>
        /// The version defaults to Unknown, so callers that omit it get the 2012 client.
        /// </summary>
        public static ICASpfClient GetSpfClient(string spfServerUrl, string spfUserName, string spfPassword, SpfProviderVersionEnum spfProviderVersion = SpfProviderVersionEnum.Unknown)
        {
            string versionStr = spfProviderVersion.ToString();

            switch (versionStr)
            {
                case "Spf2012":
                case "Unknown":
                    // This overload passes null where the connection overload passes SpfDomain.
                    return SpfClient2012.SpfClient12.Create(spfServerUrl, spfUserName, spfPassword, null);
                case "Spf2016":
                    return SpfClient2016.SpfClient16.Create(spfServerUrl, spfUserName, spfPassword, null);
                default:
                    throw new SelbeLixOpError($"Error initializing SpfClient version '{versionStr}'");
            }
        }
    }
}
