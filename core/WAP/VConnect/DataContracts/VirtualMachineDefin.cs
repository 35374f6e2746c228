/*
 * Defines the VMs requested for a deployment and the VM definitions returned: the input names a
 * template, size, disk size as text, count and parameter values, while the output adds connection
 * and OS type and carries parameter definitions.
 */
using System.Collections.Generic;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class VirtualMachineDefIn
    {
        public string VmName { get; set; }
        public int VMTemplateId { get; set; }
        public string ComputeInstanceSize { get; set; }
        public string TotalHardDiskSizeGB { get; set; }
        public int VmsCount { get; set; }

        public List<SelbeLix.Operations.Common.ParamVal> ParamValues { get; set; }
    }

    public class VirtualMachineDefOut
    {
        public string VmName { get; set; }
        public int ConnectionId { get; set; }
        public int VMTemplateId { get; set; }
        public string ComputeInstanceSize { get; set; }
        public string OsType { get; set; }
        public int VmsCount { get; set; }
        public SelbeLix.WAP.Common.ParamDef ParamDefs { get; set; }
    }
}
