/*
 * Charges invoices and creates card tokens through the Stripe library, reading the secret key and
 * a zero-decimal currency list from the settings of a billing repository. Each public method opens
 * its own repository from the injected factory and disposes it when done. MakePayment converts the
 * invoice total to the currency's smallest unit before creating the charge.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using Stripe;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.Stripe.Provider
{
    public class StripeServiceProvider
    {
        private readonly ISelbeLixBillingRepositoryFactory _factory;
        public StripeServiceProvider(ISelbeLixBillingRepositoryFactory factory)
        {
            _factory = factory;
        }
        public StripeCharge MakePayment(string tokenId, IBillingInvoiceData invoice)
        {
            StripeCharge charge = null;
            var total = invoice.GetCurrentInvoiceTotal();
            using (ISelbeLixBillingRepository database = _factory.Create())
            {
                var settings = database.GetStripeSettings();
                // A comma-separated list of currency codes whose amounts are sent without
                // multiplying by 100.
                var zeroDecimalCurrencySetting = settings["StripeZeroDecimalCurrencies"];
                var apiKey = settings["StripeSecretKey"];

                // A null or empty key throws, so no charge is attempted.
                if (!string.IsNullOrEmpty(apiKey))
                {
                    var convertedAmount = ConvertToSmallestUnitOfCurrency(total, invoice.ISOCurrencySymbol, zeroDecimalCurrencySetting);

                    var chargeService = new StripeChargeService();
                    // The key goes on the library's static configuration, because this charge
                    // service is built without a key of its own.
                    StripeConfiguration.SetApiKey(apiKey);

                    charge = chargeService.Create(new StripeChargeCreateOptions
                    {
                        Amount = convertedAmount,
                        Currency = invoice.ISOCurrencySymbol.ToLower(),
                        Description = string.Format("Payment for Billing Invoice Id '{0}' for the period {1}", invoice.Id, invoice.InvoiceStartTime.ToShortDateString()),
                        SourceTokenOrExistingSourceId = tokenId,
                        ReceiptEmail = invoice.AccountUserId
                    });
                }
                else
                {
                    throw new Exception("The Stripe Secret API key is not configured");
                }
            }
            return charge;
        }
        public StripeToken GetStripePaymentToken(StripeCreditCardOptions card)
        {
            using (ISelbeLixBillingRepository database = _factory.Create())
            {
                var settings = database.GetStripeSettings();
                var tokenService = new StripeTokenService(settings["StripeSecretKey"]);
                var tokenCreateOptions = new StripeTokenCreateOptions() { Card = card };
                // Result blocks until the token is created, and a failure surfaces wrapped in an
                // AggregateException.
                var token = tokenService.CreateAsync(tokenCreateOptions).Result;

                return token;
            }
        }
        private int ConvertToSmallestUnitOfCurrency(decimal amountToPay, string isoCurrencySymbol, string zeroDecimalCurrencySetting)
        {
            // Codes must match exactly, including case and spaces, since entries are neither
            // trimmed nor case-folded.
            var zeroDecimalCurrenciesList = string.IsNullOrEmpty(zeroDecimalCurrencySetting) ? new List<String>() : zeroDecimalCurrencySetting.Split(',').ToList();
            var result = amountToPay;

            //1.In Stripe all currencies are to be represented in their smallest unit.This is usually 100 for most of the currencies(e.g.USD, EUR, GBP etc.) except for some(e.g.JPY).Holding the worlds definitive list of zero decimal currencies set by stripe.
            //2.https://support.stripe.com/questions/which-currencies-does-stripe-support

            if (!zeroDecimalCurrenciesList.Contains(isoCurrencySymbol))
            {
                // For example, 19.99 USD becomes 1999, while 500 in a listed currency stays 500.
                result = amountToPay * 100;
            }
            // The default midpoint rounding goes to even, so 1000.5 becomes 1000. An amount
            // outside the int range throws OverflowException.
            return (int)Math.Round(result);
        }
    }
}
