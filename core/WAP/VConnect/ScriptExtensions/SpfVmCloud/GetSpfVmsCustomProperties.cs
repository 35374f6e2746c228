using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using System.Collections;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud
{
    /// <summary>
    /// Gets the custom properties of Spf VMs
    /// </summary>
    public class GetSpfVmsCustomProperties : SpfVmCloudTenantOperationBase
    {
        /// <summary>
        /// Gets or sets the VMs to query.
        /// </summary>
        public VMsInfo VMsInfo { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetSpfVmsCustomProperties" /> class.
        /// </summary>
        /// <param name="vmsInfo">The VMs to query.</param>
        /// <param name="c">The SPF VM connection.</param>
        public GetSpfVmsCustomProperties(VMsInfo vmsInfo, SpfVmCloudConnection c) :
            base(null, c)
        {
            // The base receives a null subscription id, because this query does not depend on a
            // subscription.
            VMsInfo = vmsInfo;
            IsAutoGenerateParamVariables = true;
        }
    }

    /// <summary>
    /// List of basic VM information
    /// </summary>
    public class VMsInfo : IPowershellSerializable
    {
        public VMsInfo()
        {
            // The list is created here so that callers can add VMs without a null check.
            VMList = new List<VMBasicInfo>();
        }

        public List<VMBasicInfo> VMList { get; set; }
    }

    /// <summary>
    /// Basic VM information
    /// </summary>
    public class VMBasicInfo : IPowershellSerializable
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public int VMConfigId { get; set; }
    }

    /// <summary>
    /// VM information with its custom properties
    /// </summary>
    public class VMCustomPropertiesInfo : VMBasicInfo
    {
        /// <summary>
        /// The script fills this table with the property name as key and the property value as
        /// value.
        /// </summary>
        public Hashtable CustomProperties { get; set; }
    }
}
