namespace SelbeLix.WAP.VConnect.ScriptExtensions.Backups.Objects
{
    /// <summary>
    /// Details of Hyper-V VM availability validation
    /// </summary>
    public class ValidateHyperV_VMAvailabilityDetails
    {
        /// <summary>
        /// Is the Hyper-V Vm available?
        /// </summary>
        public bool IsVMAvailable { get; set; }
    }
}
