/*
 * Records whether a VM was removed from its parent, as lookup error detail.
 */
namespace SelbeLix.VMware.VimClient.Result {
    public class VMInfoErrorResult {
        public bool IsVMRemovedFromParent { get; set; }
    }
}
