/*
 * Result of checking a VM name, with a message and comma-separated alternate names.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class VMNameValidationOut
    {
        public string VMName { get; set; }

        public string AlternateVmNamesCsv { get; set; }

        public bool IsValid { get; set; }

        public string Message { get; set; }

        public VMNameValidationOut()
        {

        }

        /// <summary>
        /// Only vmName is required. Because isValid defaults to false, new
        /// VMNameValidationOut("web1") reports web1 as invalid with no message or alternates.
        /// </summary>
        public VMNameValidationOut(string vmName, bool isValid = false, string message = null, string alternateVmNamesCsv = null)
        {
            IsValid = isValid;
            Message = message;
            VMName = vmName;
            AlternateVmNamesCsv = alternateVmNamesCsv;
        }

    }
}
