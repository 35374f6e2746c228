/*
 * The outcome of an add-on quota request: success, whether the add-on can be deleted, and detail
 * text.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts.VAC
{
    public class VacAddOnQuotaResultOut
    {
        public bool CanAddOnBeDeleted { get; set; }
        public bool IsSuccess { get; set; }
        public string Details { get; set; }
    }
}
