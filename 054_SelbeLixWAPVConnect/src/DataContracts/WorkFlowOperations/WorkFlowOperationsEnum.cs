namespace SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations
{
    /// <summary>
    /// Workflow operations that can run against a virtual machine; the numeric values are fixed.
    /// </summary>
    public enum WorkFlowOperationsEnum
    {
        ReconfigureVM = 100,
        ExecuteCustomCommand = 200
    }
}
