/*
 * Two mutable payment method records. PaymentMethod has the common fields: id, masked account
 * number, disabled flag and audit fields with nullable timestamps. CreditCardPaymentMethod is
 * internal to this assembly, repeats those fields and adds card type, scheme and expiry date as
 * strings to satisfy ICreditCardPaymentMethod.
 */
using System;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    public class PaymentMethod : IPaymentMethod
    {
        public long Id { get; set; }

        public string AccountNumberMask { get; set; }

        public bool IsDisabled { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? Created { get; set; }

        public string LastUpdatedBy { get; set; }

        public DateTime? LastUpdated { get; set; }

    }

    internal class CreditCardPaymentMethod : IPaymentMethod, ICreditCardPaymentMethod
    {
        public long Id { get; set; }

        public string CardType { get; set; }

        public string CardTypeString { get; set; }

        public string CardScheme { get; set; }

        public string ExpiryDate { get; set; }

        public string AccountNumberMask { get; set; }

        public bool IsDisabled { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? Created { get; set; }

        public string LastUpdatedBy { get; set; }

        public DateTime? LastUpdated { get; set; }
   
    }
}
