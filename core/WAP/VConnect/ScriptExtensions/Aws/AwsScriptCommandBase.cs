using SelbeLix.WAP.VConnect.DataContracts.Aws;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.Aws
{
    /// <summary>
    /// Base class for Aws Resource operations
    /// </summary>
    public abstract class AwsResourceOperationBase : AwsTenantOperationBase
    {
        /// <summary>
        /// Gets or sets the instance id.
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// The VM unique id is exposed to the script as InstanceId.
        /// </summary>
        protected AwsResourceOperationBase(string subscriptionId, AwsConnection c, string vmUniqueId) :
            base(subscriptionId, c)
        {
            InstanceId = vmUniqueId;
        }        
    }

    /// <summary>
    /// Aws tenant operation base class
    /// </summary>
    public abstract class AwsTenantOperationBase : FileBasedScript
    {
        /// <summary>
        /// The paths are searched in order, the first being the "Azure" subfolder.
        /// </summary>
        private static string[] lookupPaths = new string[] { @"bin\Scriptlets\Azure", @"bin\Scriptlets", @"bin\Extensions\Scriptlets", @"Extensions\Scriptlets", @"Scriptlets", String.Empty };

        /// <summary>
        /// Gets the complete list of possible paths to the folder where the scriptlet for this command is supposed to live
        /// </summary>
        protected override string[] ScriptLookupPaths
        {
            get { return lookupPaths; }
        }

        /// <summary>
        /// Gets the fully qualified namespace including the assembly name for the location of this scriptlet
        /// </summary>
        protected override string ScriptNamespace
        {
            // This must match where the AWS scriptlets are embedded.
            get { return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "Aws.Scriptlets"); }
        }

        #region In\out Info

        /// <summary>
        /// Gets or sets the subscription id.
        /// </summary>
        public string SubscriptionId { get; set; }

        public int ConnectionId { get; set; }

        public string ConnectionName { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        /// <summary>
        /// The aws account access key id
        /// </summary>
        public string AwsAccessKeyId { get; set; }

        /// <summary>
        /// The aws account secret access key
        /// </summary>
        public string AwsSecretAccessKey { get; set; }
        /// <summary>
        /// Gets or sets the Aws VPC id.
        /// </summary>
        /// <value>The VPC id.</value>
        public string VpcId { get; set; }

        /// <summary>
        /// Gets or sets the subnet id.
        /// </summary>
        /// <value>The subnetid.</value>
        public string SubnetId { get; set; }

        /// <summary>
        /// Gets or sets the Aws region name.
        /// </summary>
        /// <value>The region name.</value>
        public string RegionName { get; set; }

        #endregion

        /// <summary>
        /// Connection fields are copied once at construction, so later changes to the connection
        /// are not seen. A null connection throws NullReferenceException.
        /// </summary>
        protected AwsTenantOperationBase(string subscriptionId, AwsConnection c)
        {
            SubscriptionId = subscriptionId;
            ConnectionId = c.ConnectionId;
            ConnectionName = c.ConnectionName;
            ConnectionType = c.ConnectionType;
            AwsAccessKeyId = c.AwsAccessKeyId;
            AwsSecretAccessKey = c.AwsSecretAccessKey;
            RegionName = c.RegionName;
            VpcId = c.VpcId;
            SubnetId = c.SubnetId;
        }


    }
    
}
