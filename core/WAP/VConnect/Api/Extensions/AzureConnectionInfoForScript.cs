/*
 * Converts an AzureConnection into what connection scripts receive: three plain settings and a
 * PSCredential built from the application id and password. ConnectionScriptBase adds the
 * credential as a script variable and turns the strings into String parameters.
 */
using SelbeLix.WAP.VConnect.DataContracts;
using System.Linq;
using System.Security;
using System.Management.Automation;
using SelbeLix.WAP.Common.PowerShell;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    internal class AzureConnectionInfoForScript
    {
        public string AADAzureSubscriptionId { get; set; }
        public string AADSubscriptionTenantId { get; set; }
        public string DefaultLocation { get; set; }
        public PSCredential ServerCred { get; set; }

        public static AzureConnectionInfoForScript CreateFrom(AzureConnection ac)
        {
            SecureString securedPassword = new SecureString();
            if (!string.IsNullOrEmpty(ac.AADApplicationPassword))
            {
                // Copies the password into the SecureString one character at a time. A null or
                // empty password leaves it empty, and the credential is still built, with a blank
                // password.
                ac.AADApplicationPassword.ToCharArray().ToList().ForEach(c => securedPassword.AppendChar(c));
            }

            return new AzureConnectionInfoForScript {
                AADAzureSubscriptionId = ac.SubscriptionGuid,
                AADSubscriptionTenantId = ac.AADSubscriptionTenantId,
                DefaultLocation = ac.DefaultLocation,
                ServerCred = new PSCredential(ac.AADApplicationId, securedPassword)
            };
        }
    }
}
