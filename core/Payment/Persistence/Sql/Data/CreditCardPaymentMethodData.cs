/*
 * Maps a credit card payment method to the CreditCardPaymentMethods table in the Payment schema;
 * as a PaymentMethodData subclass it also carries the shared id, mask, audit and disabled fields.
 */
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Operations.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace SelbeLix.Payment.Persistence.Sql.Data
{
    [Table("CreditCardPaymentMethods", Schema = "Payment")]
    public class CreditCardPaymentMethodData : PaymentMethodData, ICreditCardPaymentMethod
    {
        [Required, MaxLength(3)]
        public string CardType {get; set;}

        [Required, MaxLength(50)]
        public string CardTypeString { get; set; }

        [MaxLength(50)]
        public string CardScheme { get; set; }
        
        /// <summary>
        /// Seven characters at most, held as text rather than as a date.
        /// </summary>
        [Required, MaxLength(7)]
        public string ExpiryDate { get; set; }

        public CreditCardPaymentMethodData() : base() { }

        public CreditCardPaymentMethodData(ICreditCardPaymentMethod data)
        {
            DataMapper.Map(data, this);
        }
    }
}
