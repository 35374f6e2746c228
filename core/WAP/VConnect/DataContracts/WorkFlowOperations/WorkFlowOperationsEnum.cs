/*
 * Workflow operations on virtual machines and resource groups, numbered 100 to 900 in steps of
 * 100; no member is zero, so a default value is unnamed.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations
{
    public enum WorkFlowOperationsEnum
    {
        ReconfigureVM = 100,
        ExecuteCustomCommand = 200,
        ResetAdminPassword = 300,
        Provision = 400,
        UpdateVMConfig = 500,
        VMCustomCommand = 600,
        ExecuteQuickCommand = 700,
        PowerOperationVirtualMachine = 800,
        ResourceGroupCreateVM = 900
    }
}
