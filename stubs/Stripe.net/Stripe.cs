// Stand-in for Stripe.net (legacy API): no payment service here. A charge is declined unless a test
// sets StripeChargeService.ChargesSucceed; as with the service's card errors, a decline is thrown
// as a StripeException, not answered as a charge.
using System;
using System.Threading.Tasks;

namespace Stripe
{
    public static class StripeConfiguration
    {
        internal static string ApiKey { get; private set; }

        public static void SetApiKey(string newApiKey) => ApiKey = newApiKey;
    }

    public class StripeSource
    {
        public string Id { get; set; }
    }

    public class StripeCharge
    {
        public string Id { get; set; }
        public int Amount { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public string ReceiptEmail { get; set; }
        public bool Paid { get; set; }
        public string Status { get; set; }
        public string FailureCode { get; set; }
        public string FailureMessage { get; set; }
        public string BalanceTransactionId { get; set; }
        public StripeSource Source { get; set; }
        public DateTime Created { get; set; }
    }

    public class StripeChargeCreateOptions
    {
        public int? Amount { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public string SourceTokenOrExistingSourceId { get; set; }
        public string ReceiptEmail { get; set; }
    }

    public class StripeChargeService
    {
        /// <summary>Set by a test to have charges answered paid; otherwise every charge is declined.</summary>
        public static bool ChargesSucceed { get; set; }

        public StripeChargeService() { }

        public StripeChargeService(string apiKey) { }

        public virtual StripeCharge Create(StripeChargeCreateOptions createOptions)
        {
            if (!ChargesSucceed)
                throw new StripeException("Your card was declined.");
            return new StripeCharge
            {
                Id = "ch_" + Guid.NewGuid().ToString("N"),
                Amount = createOptions.Amount ?? 0,
                Currency = createOptions.Currency,
                Description = createOptions.Description,
                ReceiptEmail = createOptions.ReceiptEmail,
                Source = new StripeSource { Id = createOptions.SourceTokenOrExistingSourceId },
                Created = DateTime.UtcNow,
                Paid = true,
                Status = "succeeded",
                BalanceTransactionId = "txn_" + Guid.NewGuid().ToString("N")
            };
        }
    }

    public class StripeException : Exception
    {
        public StripeException(string message) : base(message) { }
    }

    public class StripeCreditCardOptions
    {
        public int? ExpirationMonth { get; set; }
        public int? ExpirationYear { get; set; }
        public string Number { get; set; }
        public string AddressCity { get; set; }
        public string AddressCountry { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressState { get; set; }
        public string AddressZip { get; set; }
        public string Currency { get; set; }
        public string Cvc { get; set; }
        public string Name { get; set; }
    }

    public class StripeTokenCreateOptions
    {
        public StripeCreditCardOptions Card { get; set; }
    }

    public class StripeToken
    {
        public string Id { get; set; }
        public bool Used { get; set; }
        public DateTime Created { get; set; }
    }

    public class StripeTokenService
    {
        public StripeTokenService(string apiKey) { }

        public virtual Task<StripeToken> CreateAsync(StripeTokenCreateOptions createOptions)
        {
            if (createOptions?.Card == null) throw new ArgumentException("A card is required.", nameof(createOptions));
            return Task.FromResult(new StripeToken { Id = "tok_" + Guid.NewGuid().ToString("N"), Created = DateTime.UtcNow });
        }
    }
}
