/*
 * Extra user and product details with every field a string, so the registration time and the
 * IsJustAssociate flag arrive as text.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    public class WHMCSAdditionalInfo
    {
        public string UserId { get; set; }

        public string UserFullName { get; set; }

        public string ProductId { get; set; }

        public string ProductInstanceId { get; set; }

        public string RegistrationTime { get; set; }

        public string IsJustAssociate { get; set; }
    }
}
