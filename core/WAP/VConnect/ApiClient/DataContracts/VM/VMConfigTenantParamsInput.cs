/*
 * Input that sets tenant parameter values for one VM config, as a list of ParamVal entries.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class VMConfigTenantParamsInput
    {
        public int VmConfigId { get; set; }

        public List<ParamVal> TenantParameters { get; set; }
    }
}
