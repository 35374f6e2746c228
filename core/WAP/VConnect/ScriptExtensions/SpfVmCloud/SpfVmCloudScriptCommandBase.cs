/*
 * Gives the SPF VM cloud script commands a common base that holds a connection's settings as
 * properties. It also points script lookup at the SpfVmCloud scriptlet folders and namespace. A
 * derived command hands its constructor a subscription id and an SpfVmCloudConnection. The short
 * constructor unpacks the connection and chains to the long one, which copies each value into the
 * property of the same name. The resource base adds a resource name, a type, a VM id and an owner
 * role id that it gets through the connection.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud
{
    /// <summary>
    /// Base class for Spf Vm cloud resource operations
    /// </summary>
    public abstract class SpfVmCloudResourceOperationBase : SpfVmCloudTenantOperationBase
    {
        /// <summary>
        /// Gets or sets the resource name.
        /// </summary>
        public string ResourceName { get; set; }

        /// <summary>
        /// Gets or sets the resource type.
        /// </summary>
        public string ResourceType { get; set; }

        /// <summary>
        /// Gets or sets the owner (user role id).
        /// </summary>
        public string OwnerName { get; set; }

        /// <summary>
        /// Gets or sets the VM id.
        /// </summary>
        public string VmId { get; set; }

        /// <summary>
        /// The tenant base runs first, so every connection field is already set before the resource
        /// fields are assigned. The owner is whatever c.GetUserRoleId returns for userName. Both
        /// userName and vmId default to null when the caller leaves them out.
        /// </summary>
        protected SpfVmCloudResourceOperationBase(string subscriptionId, SpfVmCloudConnection c, string resourceName, string resourceType, string userName = null, string vmId = null) :
            base(subscriptionId, c)
        {
            ResourceName = resourceName;
            ResourceType = resourceType;
            OwnerName = c.GetUserRoleId(userName);
            VmId = vmId;
        }
    }

    /// <summary>
    /// Spf Vm cloud tenant operation base class
    /// </summary>
    public abstract class SpfVmCloudTenantOperationBase : FileBasedScript
    {
        /// <summary>
        /// Folders are listed from most specific to least. The last entry is an empty relative
        /// path. The field is static, so one array is shared by every instance of every derived
        /// command.
        /// </summary>
        private static string[] lookupPaths = new string[] { @"bin\Scriptlets\SpfVmCloud", @"bin\Scriptlets", @"bin\Extensions\Scriptlets", @"Extensions\Scriptlets", @"Scriptlets", String.Empty };

        /// <summary>
        /// Gets the complete list of possible paths to the folder where the scriptlet for this command is supposed to live
        /// </summary>
        protected override string[] ScriptLookupPaths
        {
            // The shared static array itself is returned, not a copy, so changing one of its
            // elements would change the lookup paths of every SpfVmCloud command.
            get { return lookupPaths; }
        }

        /// <summary>
        /// Gets the fully qualified namespace including the assembly name for the location of this scriptlet
        /// </summary>
        protected override string ScriptNamespace
        {
            // Yields SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud.Scriptlets, built from the
            // common extensions namespace plus this family's Scriptlets folder.
            get { return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "SpfVmCloud.Scriptlets"); }
        }

        #region In\out Info

        public string SubscriptionId { get; set; }

        public int ConnectionId { get; set; }

        public string ConnectionName { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public string SpfServerUrl { get; set; }

        public string SpfDomain { get; set; }

        public string SpfUserName { get; set; }

        public string SpfPassword { get; set; }

        public string VmmStampId { get; set; }

        public string VmmStampName { get; set; }

        public string VmmCloudId { get; set; }

        public string VmmCloudName { get; set; }

        public string VmmStampUserName { get; set; }

        public string VmmStampPassword { get; set; }

        public bool IsAllowManagement { get; set; }

        public bool IsEnabledForProvisioning { get; set; }

        public bool IsSDNConfigured { get; set; }

        public SpfProviderVersionEnum SpfProviderVersion { get; set; }

        #endregion

        /// <summary>
        /// Spreads the connection into the long constructor's positional arguments, so c must not
        /// be null, since every argument reads a member of it. The SPF arguments go URL, user name,
        /// password, domain, which is the long constructor's parameter order and not the order of
        /// the properties. Reordering the arguments would silently swap string values.
        /// </summary>
        protected SpfVmCloudTenantOperationBase(string subscriptionId, SpfVmCloudConnection c) :
            this(subscriptionId, c.ConnectionId, c.ConnectionName, c.ConnectionType, c.SpfServerUrl, c.SpfUserName, c.SpfPassword, c.SpfDomain,
                c.VmmStampId, c.VmmStampName, c.VmmCloudId, c.VmmCloudName, c.VmmStampUserName, c.VmmStampPassword,
                c.IsAllowManagement, c.IsEnabledForProvisioning, c.IsSDNConfigured, c.SpfProviderVersion)
        {
        }

        /// <summary>
        /// Assigns each argument to its property with no checks, so null or empty values pass
        /// straight through. subscriptionId may be null, as GetSpfVmsCustomProperties passes null
        /// for it.
        /// </summary>
        protected SpfVmCloudTenantOperationBase(string subscriptionId, int connectionId, string connectionName, ConnectionTypeEnum connectionType,
            string spfServerUrl, string spfUserName, string spfPassword, string spfDomain, string vmmStampId, string vmmStampName,
            string vmmCloudId, string vmmCloudName, string vmmStampUserName, string vmmStampPassword, bool isAllowManagement,
            bool isEnabledForProvisioning, bool isSDNConfigured, SpfProviderVersionEnum spfProviderVersion)
        {
            SubscriptionId = subscriptionId;
            ConnectionId = connectionId;
            ConnectionName = connectionName;
            ConnectionType = connectionType;
            SpfServerUrl = spfServerUrl;
            SpfUserName = spfUserName;
            SpfPassword = spfPassword;
            SpfDomain = spfDomain;
            VmmStampId = vmmStampId;
            VmmStampName = vmmStampName;
            VmmCloudId = vmmCloudId;
            VmmCloudName = vmmCloudName;
            VmmStampUserName = vmmStampUserName;
            VmmStampPassword = vmmStampPassword;
            IsAllowManagement = isAllowManagement;
            IsEnabledForProvisioning = isEnabledForProvisioning;
            IsSDNConfigured = isSDNConfigured;
            SpfProviderVersion = spfProviderVersion;
        }
    }
}
