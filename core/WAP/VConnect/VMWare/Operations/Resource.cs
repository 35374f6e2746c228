/*
 * Fixed texts for the approval wait; WaitFailure ends in a colon and a space so the failure detail
 * can be appended.
 */
namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    /// <summary>
    /// Texts of the vCenter operations.
    /// </summary>
    internal static class Resource
    {
        internal const string AddVmOp_WaitForApproval = "Wait for approval";
        internal const string WaitForApprovalOp_NotComplete = "The approval is not complete yet.";
        internal const string WaitForApprovalOp_WaitFailure = "Waiting for approval failed: ";
    }
}
