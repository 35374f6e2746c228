/*
 * Identifies one operation within a deployment to force a retry on, and the kind of retry to
 * apply.
 */
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class ForceRetryOpInput
    {
        public long DeploymentId { get; set; }
        public long OperationId { get; set; }
        public ForceRetryOpsType ForceRetryOpsType { get; set; }
    }
}
