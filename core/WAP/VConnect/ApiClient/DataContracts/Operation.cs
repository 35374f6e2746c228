/*
 * Wraps a single command name for an operation request.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class Operation
    {
        public string Command { get; set; }
    }
}
