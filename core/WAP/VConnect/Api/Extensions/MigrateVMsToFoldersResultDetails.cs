/*
 * String lists for a folder migration's outcome: passed and failed VMs, the resource pools of each
 * group, and the failure reasons.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class MigrateVMsToFoldersResultDetails
    {
        public List<string> PassedVMs { get; set; }
        public List<string> PassedVMsRP { get; set; }
        public List<string> FailedVMs { get; set; }
        public List<string> FailedVMsRP { get; set; }
        public List<string> FailedVMsReason { get; set; }
    }
}
