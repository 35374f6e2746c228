/*
 * Declares the billing contact and address fields, plus a record id and the owning user id, that a
 * payment gateway implementation reads for one customer. Every member has a getter and a setter.
 */
namespace SelbeLix.Payment.Contracts.Interfaces
{
    /// <summary>
    /// The tenant's billing details handed to a payment gateway.
    /// </summary>
    public interface ICustomerProfile
    {
        long Id { get; set; }

        string UserId { get; set; }

        string BillingFirstName { get; set; }

        string BillingLastName { get; set; }

        string BillingCompany { get; set; }

        string BillingAddress1 { get; set; }

        string BillingAddress2 { get; set; }

        string BillingCity { get; set; }

        string BillingState { get; set; }

        string BillingPostalCode { get; set; }

        string BillingCountryCode { get; set; }

        string BillingPhoneNumber { get; set; }

        string BillingEmailAddress { get; set; }
    }
}
