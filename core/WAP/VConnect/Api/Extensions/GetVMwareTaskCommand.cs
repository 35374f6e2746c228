/*
 * Tenant operation that identifies a VMware task by id, with an optional result type hint. It
 * passes an empty-constructed VMwareVMLocation and a null subscription and host name to the base.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class GetVMwareTaskCommand : TenantOperationBase
    {
        public string TaskId { get; set; }
        public string TaskResultTypeHint { get; set; }

        public GetVMwareTaskCommand(VSphereConnInfo vsc, string taskId, string taskResultTypeHint = null)
			: base(vsc, new VMwareVMLocation(), null, null)
        {
            TaskId = taskId;
            TaskResultTypeHint = taskResultTypeHint;
        }
    }
}
