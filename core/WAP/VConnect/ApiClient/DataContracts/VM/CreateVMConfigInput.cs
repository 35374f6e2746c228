/*
 * Input for creating a VM config. It names the VM, its resource group, the compute instance and
 * the connection, and carries template and user-detail parameter values plus an optional lifetime.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class CreateVMConfigInput
    {
        public string ResourceGroupName { get; set; }

        public string VMName { get; set; }

        public int ComputeInstanceId { get; set; }

        /// <summary>
        /// This is nullable, so a request can create a config with no template id.
        /// </summary>
        public int? VMTemplateId { get; set; }

        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public ParameterValues TemplateParamValues { get; set; }

        public Dictionary<string,string> UserDetailsParamValues { get; set; }

        public string VMDuration { get; set; }

        /// <summary>
        /// This is nullable, so it can be left unset next to the VMDuration string.
        /// </summary>
        public DateTime? VMExpiryDate { get; set; }
    }
}
