/*
 * Wraps a typed input for a named workflow operation with its subscription and the target VM's
 * name and config id.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations
{
    public class WorkFlowOperationRequest<T>
    {
        public string SubscriptionId { get; set; }

        public T Input { get; set; }

        public string OperationName { get; set; }

        public string VMName { get; set; }

        public int VMConfigId { get; set; }
    }
}
