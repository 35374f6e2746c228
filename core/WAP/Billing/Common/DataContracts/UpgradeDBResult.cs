/*
 * Outcome of a database upgrade, with its error message.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class UpgradeDBResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }
}
