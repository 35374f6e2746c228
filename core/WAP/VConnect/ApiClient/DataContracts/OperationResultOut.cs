/*
 * Reports an operation's outcome: the command, whether it succeeded, and an error message with
 * details.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class OperationResultOut
    {
        public string Command { get; set; }
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorDetails { get; set; }
    }
}
