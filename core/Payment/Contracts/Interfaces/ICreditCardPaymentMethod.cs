/*
 * Extends IPaymentMethod with card type, scheme and expiry date, all held as strings.
 */
namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface ICreditCardPaymentMethod : IPaymentMethod
    {
        string CardType { get; set; }

        string CardTypeString { get; set; }

        string CardScheme { get; set; }

        string ExpiryDate { get; set; }

    }
}
