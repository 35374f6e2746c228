/*
 * Shared base for script operations against a vSphere server. It holds the server Uri, datacenter,
 * cluster, VM location, subscription and host name, along with the scriptlet lookup paths and
 * namespace. The two constructors taking connection objects parse HostServerUrl and forward to the
 * full constructor. That constructor wraps the password in a SecureString and registers a
 * PSCredential as the script variable VIServerCred.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.Linq;
using System.Management.Automation;
using System.Security;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public abstract class TenantOperationBase : FileBasedScript
    {
        /// <summary>
        /// This is a single static array, and ScriptLookupPaths hands the same instance to every
        /// operation, so a change to its elements would be seen everywhere.
        /// </summary>
        private static readonly string[] lookupPaths = new [] {"bin\\Scriptlets", "bin\\Extensions\\Scriptlets", "Extensions\\Scriptlets", "Scriptlets", ""};
        protected override string[] ScriptLookupPaths { get { return lookupPaths; } }
        /// <summary>
        /// This evaluates to "SelbeLix.WAP.VConnect.ScriptExtensions.VMware.Scriptlets".
        /// </summary>
        protected override string ScriptNamespace { get { return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "VMware.Scriptlets"); } }

        private readonly Uri _hostServerUrl;

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Datacenter { get; set; }

        public string Cluster { get; set; }

        public string SubscriptionId { get; set; }

        public string HostName { get; set; }

        /// <summary>
        /// Host part of the parsed server Uri. HostServerPort gives its port, which Uri fills with
        /// the scheme default, such as 443 for https, when none is written.
        /// </summary>
        public string HostServerName
        {
            get { return _hostServerUrl.Host; }
        }

        public int HostServerPort
        {
            get { return _hostServerUrl.Port; }
        }

        public string ResourcePoolName { get; set; }
        public string FolderName { get; set; }
        public string RootFolderPath { get; set; }

        /// <summary>
        /// new Uri throws on a null, relative or malformed HostServerUrl before any field is set.
        /// </summary>
        protected TenantOperationBase(VSphereConnInfo vsc, VMwareVMLocation vmLocation, string subscriptionId, string hostName)
            : this(new Uri(vsc.HostServerUrl), vmLocation, vsc.UserName, vsc.Password, subscriptionId, vsc.Datacenter, vsc.Cluster, hostName)
        {
        }

        protected TenantOperationBase(IVSphereConnectionData hc, VMwareVMLocation vmLocation, string subscriptionId, string hostName)
            : this(new Uri(hc.HostServerUrl), vmLocation, hc.UserName, hc.Password, subscriptionId, hc.Datacenter, hc.Cluster, hostName)
        {
        }

        protected TenantOperationBase(Uri hostServerUrl, VMwareVMLocation vmLocation, string userName, string password, string subscriptionId,
            string datacenter, string cluster, string hostName)
        {
            // UserName and Password stay unset on this path; the credentials reach scripts only
            // through the VIServerCred variable.
            this._hostServerUrl = hostServerUrl;
            this.ResourcePoolName = vmLocation.ResourcePoolName;
            this.FolderName = vmLocation.FolderName;
            this.RootFolderPath = vmLocation.RootFolderPath;
            this.Datacenter = datacenter;
            this.Cluster = cluster;
            this.HostName = hostName;
            this.SubscriptionId = subscriptionId;

            var securedPassword = new SecureString();

            // A null or empty password yields an empty SecureString rather than an exception.
            if (!string.IsNullOrEmpty(password))
            {
                password.ToCharArray().ToList().ForEach(c => securedPassword.AppendChar(c));
            }
            ScriptVariables.Add("VIServerCred", new PSCredential(userName, securedPassword));
        }

		/// <summary>
		/// Stores the plain user name and password, and leaves the location, subscription and the
		/// VIServerCred variable unset.
		/// </summary>
		protected TenantOperationBase(Uri hostServerUrl, string userName, string password, string datacenter, string cluster, string hostName)
		{
			this._hostServerUrl = hostServerUrl;
			this.UserName = userName;
			this.Password = password;
			this.Datacenter = datacenter;
			this.Cluster = cluster;
			this.HostName = hostName;
		}
	}
}
