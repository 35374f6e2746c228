/*
 * Builds SPF and VMM connection details for a platform connection id. SpfVmCloud connections are
 * built straight from the stored row. Veeam and Commvault rows carry nested VM cloud server info,
 * and their SPF URL and credentials and their VMM stamp name and credentials are copied into a new
 * SpfVmCloudConnection. Any other connection type gives null.
 */
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    class SpfConnectionHelper
    {
        public SpfConnectionHelper() { }

        /// <summary>
        /// Requires connectionId to exist in PlatformConnections, since the matching row's
        /// ConnectionType is read directly.
        /// </summary>
        public static SpfVmCloudConnection GetSpfConnectionDetails(IVConnectRepository repository, int connectionId)
        {
            // base on connection type, get existing SPF connection info - for Veeam or Commvault type connections

            PlatformConnectionData cData = repository.PlatformConnections.FirstOrDefault(q => q.ConnectionId == connectionId);

            // Handled before the switch because this type is built from the row itself, not from
            // nested server info.
            if (cData.ConnectionType == ConnectionTypeEnum.SpfVmCloud)
            {
                return new SpfVmCloudConnection(cData);
            }

            VMCloudConnectionDetailsIn connectionDetailsIn;

            switch (cData.ConnectionType)
            {
                case ConnectionTypeEnum.Veeam:

                    // For Veeam, the SPF and VMM details come from the server info parsed by
                    // VeeamBackupConnectionIn.
                    connectionDetailsIn = (new VeeamBackupConnectionIn(cData)).VMCloudServerInfo;

                    return new SpfVmCloudConnection
                    {
                        SpfServerUrl = connectionDetailsIn.SPFServerUrl,
                        SpfUserName = connectionDetailsIn.SPFServerUsername,
                        SpfPassword = connectionDetailsIn.SPFServerPassword,
                        VmmStampName = connectionDetailsIn.VMMServerName,
                        VmmStampUserName = connectionDetailsIn.VMMServerUsername,
                        VmmStampPassword = connectionDetailsIn.VMMServerPassword
                    };

                case ConnectionTypeEnum.Commvault:
                    // For Commvault, the field mapping is the same as for Veeam, but the data
                    // comes through CommvaultConnectionIn.
                    connectionDetailsIn = (new CommvaultConnectionIn(cData)).VMCloudServerInfo;

                    return new SpfVmCloudConnection
                    {
                        SpfServerUrl = connectionDetailsIn.SPFServerUrl,
                        SpfUserName = connectionDetailsIn.SPFServerUsername,
                        SpfPassword = connectionDetailsIn.SPFServerPassword,
                        VmmStampName = connectionDetailsIn.VMMServerName,
                        VmmStampUserName = connectionDetailsIn.VMMServerUsername,
                        VmmStampPassword = connectionDetailsIn.VMMServerPassword
                    };
                // Connection types other than these three give null, so callers must handle a
                // missing result.
                default: return null;
            }
        }
    }
}
