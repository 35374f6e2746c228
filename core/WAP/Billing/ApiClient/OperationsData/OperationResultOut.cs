/*
 * Plain result record for a command: its name, a success flag, and error message and details.
 */
namespace SelbeLix.WAP.Billing.ApiClient.OperationsData
{
    public class OperationResultOut
    {
        public string Command { get; set; }
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorDetails { get; set; }
    }
}
