/*
 * Converts an SpfVmCloudConnection into what SPF connection scripts receive: the VMM stamp and
 * cloud identifiers, the SDN flag, and two PSCredentials. One credential is for the VMM stamp
 * account and the other is for the SPF account. ConnectionScriptBase stores both credentials as
 * script variables and flattens the remaining properties into String parameters.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using System.Linq;
using System.Management.Automation;
using System.Security;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    internal class SystemCenterConnectionInfoForScript
    {
        public string VmmStampId { get; set; }

        public string VmmStampName { get; set; }

        public string VmmCloudId { get; set; }

        public string VmmCloudName { get; set; }

        public bool IsSDNConfigured { get; set; }

        public PSCredential ServerCred { get; set; }
        public PSCredential SfpServerCred { get; set; }

        public static SystemCenterConnectionInfoForScript CreateFrom(SpfVmCloudConnection sc)
        {
            SecureString securedPassword = new SecureString();
            // Each password gets its own SecureString. A null or empty password leaves its
            // SecureString empty, and the matching credential is still created.
            SecureString securedSpfPassword = new SecureString();
            if (!string.IsNullOrEmpty(sc.VmmStampPassword))
            {
                sc.VmmStampPassword.ToCharArray().ToList().ForEach(c => securedPassword.AppendChar(c));
            }
            if (!string.IsNullOrEmpty(sc.SpfPassword))
            {
                sc.SpfPassword.ToCharArray().ToList().ForEach(c => securedSpfPassword.AppendChar(c));
            }
            // The VMM stamp user name pairs with the stamp password and the SPF user name pairs
            // with the SPF password, each passed into the credential without checks.
            return new SystemCenterConnectionInfoForScript
            {
                VmmStampId = sc.VmmStampId,
                VmmStampName = sc.VmmStampName,
                VmmCloudId = sc.VmmCloudId,
                VmmCloudName = sc.VmmCloudName,
                IsSDNConfigured = sc.IsSDNConfigured,
                ServerCred = new PSCredential(sc.VmmStampUserName, securedPassword),
                SfpServerCred = new PSCredential(sc.SpfUserName, securedSpfPassword)
            };
        }
    }
}
