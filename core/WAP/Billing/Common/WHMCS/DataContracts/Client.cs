/*
 * Carries a billing client's identifier and email address as strings.
 */
namespace SelbeLix.WAP.Billing.Common.WHMCS.DataContracts
{
    public class Client
    {
        public string Id { get; set; }

        public string Email { get; set; }
    }
}
