/*
 * Builds and caches one remote PowerShell runspace over WS-Management, using settings held in
 * properties that a dictionary can fill. GetOrCreateRunspaceForVac builds connection info from
 * those properties. It hands back the cached runspace while the runspace's state is not in the
 * invalid list, and otherwise disposes it and opens a new one. The cached runspace is the shared
 * state, and the connection step may rewrite the port property on each call.
 */
using SelbeLix.WAP.Billing.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SelbeLix.Billing.WAP.VAC
{
    public class VacRunspaceCreator
    {
        /// <summary>
        /// Cached runspace, reused across calls until its state counts as invalid.
        /// </summary>
        private Runspace Runspace { get; set; }

        public string VeeamServerName { get; set; }

        public string VeeamUserName { get; set; }

        public string VeeamPassword { get; set; }

        public bool IsVeeamUse32BitShell { get; set; }

        public bool IsVeeamUseSSL { get; set; }

        public int RemotePortForVeeam { get; set; }

        public VacRunspaceCreator()
        {
        }

        /// <summary>
        /// Settings are read only when the "VeeamServerName" key exists; then the other five keys
        /// must also exist or the indexer throws KeyNotFoundException, and the bool and int texts
        /// must parse or a FormatException is thrown.
        /// </summary>
        public VacRunspaceCreator(IDictionary<string, string> initSettings)
        {
            if (initSettings.ContainsKey("VeeamServerName"))
            {
                VeeamServerName = initSettings["VeeamServerName"];
                VeeamPassword = initSettings["VeeamPassword"];
                VeeamUserName = initSettings["VeeamUserName"];
                IsVeeamUseSSL = Convert.ToBoolean(initSettings["IsVeeamUseSSL"]);
                IsVeeamUse32BitShell = Convert.ToBoolean(initSettings["IsVeeamUse32BitShell"]);
                RemotePortForVeeam = int.Parse(initSettings["RemotePortForVeeam"]);
            }
        }

        public Runspace GetOrCreateRunspaceForVac()
        {
            // Connection info is built on every call, even when the cached runspace is returned,
            // so the port defaults below are written to the property each time.
            WSManConnectionInfo connectionInfo = GetConnectionInfo();

            if (!IsRunspaceNotValid())
            {
                return Runspace;
            }

            if (Runspace != null)
            {
                // Disposal errors are swallowed so that a broken runspace cannot stop a new one
                // from being created.
                try
                {
                    Runspace.Dispose();
                    Runspace = null;
                }
                catch (Exception)
                {

                }
            }

            Runspace = RunspaceFactory.CreateRunspace(connectionInfo);
            // Open is synchronous, so connection failures throw here to the caller.
            Runspace.Open();

            Log.WriteDebug(GetType().Name, string.Format("Created Runspace with version: {0}", Runspace.Version));

            return Runspace;
        }

        private WSManConnectionInfo GetConnectionInfo()
        {
            // Without a server name there is no target, so null is returned.
            if (string.IsNullOrEmpty(VeeamServerName))
            {
                return null;
            }

            // Runspace Name is used to import module (Microsoft.PowerShell refers to PowerShell and Microsoft.PowerShell32 refers to PowerShell_x86)
            string shellUri = IsVeeamUse32BitShell ?
                "http://schemas.microsoft.com/powershell/Microsoft.PowerShell32"
                : "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";

            // PSCredential takes a SecureString, so the plain password is copied into one
            // character by character.
            var securePassword = new System.Security.SecureString();
            var azurePassword = VeeamPassword.ToCharArray();
            foreach (char c in azurePassword)
            {
                securePassword.AppendChar(c);
            }

            var credential = new PSCredential(VeeamUserName, securePassword);

            // 5985 and 5986 are the standard WinRM HTTP and HTTPS ports. For example, port 0 with
            // SSL becomes 5985 here and then 5986 below, while an explicit 8080 with SSL stays
            // 8080.
            if (RemotePortForVeeam <= 0)
            {
                RemotePortForVeeam = 5985;
            }

            if (IsVeeamUseSSL && RemotePortForVeeam == 5985)
            {
                RemotePortForVeeam = 5986;
            }

            var wsmanConnectionInfo = new WSManConnectionInfo(IsVeeamUseSSL, VeeamServerName, RemotePortForVeeam, "/wsman", shellUri, credential);

            // Negotiate lets the server and client agree on Kerberos or NTLM.
            wsmanConnectionInfo.AuthenticationMechanism = AuthenticationMechanism.Negotiate;
            wsmanConnectionInfo.UseCompression = true;

            return wsmanConnectionInfo;
        }

       
        /// <summary>
        /// True when there is no runspace or its state is listed in InvalidRunspaceStates;
        /// BeforeOpen, Opening and Opened are not listed, so runspaces in those states are reused.
        /// </summary>
        private bool IsRunspaceNotValid()
        {
            if (Runspace == null)
            {
                return true;
            }

            RunspaceState runspaceState = Runspace.RunspaceStateInfo.State;

            return InvalidRunspaceStates.Contains(runspaceState);
        }
        /// <summary>
        /// States in which the cached runspace is rebuilt rather than reused.
        /// </summary>
        private static readonly List<RunspaceState> InvalidRunspaceStates = new List<RunspaceState>() { RunspaceState.Broken, RunspaceState.Disconnected, RunspaceState.Disconnecting, RunspaceState.Closed, RunspaceState.Closing };

    }
}
