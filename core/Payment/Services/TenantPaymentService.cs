/*
 * Resolves a payment gateway type name to its implementor and customer-profile types, builds them
 * by reflection, and hands them form building and payment creation. The repository factory goes to
 * the implementor, and the caller's customer profile goes to the profile wrapper. For Stripe, it
 * charges an invoice through a provider built on the billing factory. Around that charge it writes
 * a request row and a response or failure row, both tagged with one GUID transaction id. It also
 * lists the configured gateway types as select options and reads app settings and PayUMoney
 * connection settings. Each repository is opened per operation inside a using block.
 */
namespace SelbeLix.Payment.Services
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using SelbeLix.Payment.Contracts;
    using SelbeLix.Payment.Contracts.Interfaces;
    using SelbeLix.Payment.Contracts.Definitions;
    using SelbeLix.Payment.Contracts.DataContracts;
    using SelbeLix.Payment.Contracts.Attributes;
    using SelbeLix.Payment.Persistence.Sql;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using global::Stripe;
    using SelbeLix.Stripe.Provider;
    using Newtonsoft.Json;
    using SelbeLix.PayUMoney.Provider.DataContracts;
    using BillingDataContracts = SelbeLix.WAP.Billing.Common.DataContracts;
    using Log = SelbeLix.WAP.Billing.Common.Log;


    public class TenantPaymentService : AdminTenantServiceBase, ITenantPaymentService
    {
        /// <summary>
        /// Billing repository factory, kept apart from the base class's payment factory _factory.
        /// It backs the Stripe provider, the app setting reads and the PayUMoney connection lookup.
        /// </summary>
        private readonly ISelbeLixBillingRepositoryFactory _billingFactory = null;
        public TenantPaymentService(IPaymentRepositoryFactory factory, ISelbeLixBillingRepositoryFactory billingFactory)
            : base(factory)
        {
            this._billingFactory = billingFactory;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Get the paymentype Definition that are configured.  These payment types are used to build dropdown select list
        /// </summary>
        public FieldDefinition GetSupportedPaymentypes()
        {
            // Options starts as an empty list, so with no configured gateway types the caller
            // still gets a usable select field with zero options rather than a null list.
            FieldDefinition response = new FieldDefinition
            {
                Name = "PaymentTypes",
                Type = typeof(List<PaymentGatewayType>),
                DisplayName = "Payment Types",
                HelpText = "Configured Payment Types",
                IsEditable = true,
                IsRequired = true,
                RenderType = RenderType.Text,
                IsSensitiveData = false,
                MaxLength = -1,
                FieldType = Contracts.Definitions.FieldType.Select,
                Options = new List<FieldOption>()
            };

            if (SupportedPaymentGatewayTypes.Any() == false)
            {
                return response;
            }

            foreach (var paymentType in SupportedPaymentGatewayTypes)
            {
                // Gateway types with no tenant payment type are left out of the list. For example,
                // three configured types of which one has a null TenantPaymentType yield two
                // options.
                if (paymentType.TenantPaymentType == null)
                {
                    continue;
                }
                // Each option is built from the gateway's Name and the full type name of its
                // tenant payment type.
                FieldOption option = new FieldOption(paymentType.Name, paymentType.TenantPaymentType.FullName);
                response.Options.Add(option);
            }

            return response;
        }
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////


        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Payment Processors create ICustomerInvoice object on OnCreateInvoice.  Invoice is created against a profile with
        /// certain date ranges.
        /// 
        /// Payment Processor creates a definition to pay that invoice, as this definition is generated  Payment Processors
        /// would substitute their own value e.g. CustomerProfileId on the definition
        /// </summary>
        public FormDefinition GetTenantPaymentDefinition(ICustomerInvoice customerInvoice, ICustomerProfile customerProfile, string paymentGatewayType, long paymentGatewayConnectionId, long tenantPaymentProfileId, string sessionId, string ipAddress, string initiatedBy, string initiatedBySource)
        {
            // The checks run in order and the first failing one throws ArgumentException, so the
            // caller learns of only one bad argument per call.
            if (customerInvoice == null)
            {
                throw new ArgumentException($"{nameof(customerInvoice)} is null", nameof(customerInvoice));
            }
            if (string.IsNullOrEmpty(customerInvoice.IsoCurrencySymbol))
            {
                throw new ArgumentException("ISO CurrencySymbol is null or empty for the Invoice");
            }
            if (customerProfile == null)
            {
                throw new ArgumentException($"{nameof(customerProfile)} is null or empty", nameof(customerProfile));
            }
            if (string.IsNullOrEmpty(paymentGatewayType))
            {
                throw new ArgumentException($"{nameof(paymentGatewayType)} is null or empty", nameof(paymentGatewayType));
            }
            if (paymentGatewayConnectionId <= 0)
            {
                throw new ArgumentException($"{nameof(paymentGatewayConnectionId)} is invalid", nameof(paymentGatewayConnectionId));
            }
            if (tenantPaymentProfileId <= 0)
            {
                throw new ArgumentException($"{nameof(tenantPaymentProfileId)} is invalid", nameof(tenantPaymentProfileId));
            }
            if (string.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentException($"{nameof(sessionId)} is null or empty", nameof(sessionId));
            }
            if (string.IsNullOrEmpty(paymentGatewayType))
            {
                throw new ArgumentException($"{nameof(ipAddress)} is null or empty", nameof(ipAddress));
            }


            FormDefinition response = null;
            // The string argument is turned into the gateway descriptor whose
            // ImplementorServiceType and CustomerProfileType drive the reflection below.
            PaymentGatewayType gateWayType = GetPaymentGatewayType(paymentGatewayType);
            using (IPaymentRepository repository = _factory.Create())
            {
                // Activator needs a public constructor on the implementor type that accepts the
                // payment repository factory. The customer profile type needs one that accepts an
                // ICustomerProfile. A type without such a constructor fails here, and one that
                // does not implement the interface fails the cast.
                var paymentGateWayImplementer = (IPaymentGatewayImplementorService)Activator.CreateInstance(gateWayType.ImplementorServiceType, new object[] { this._factory });
                var customerProfileConnection = (ICustomerProfile)Activator.CreateInstance(gateWayType.CustomerProfileType, new object[] { customerProfile });
                // Both records are loaded through this repository and passed on while it is still
                // open. It is disposed only after GetPaymentCreateDefinition returns.
                var tenantPaymentProfile = repository.GetTenantPaymentProfileById(tenantPaymentProfileId);
                var paymentGateWayConnection = repository.GetPaymentGatewayConnectionById(paymentGatewayConnectionId);
                response = paymentGateWayImplementer.GetPaymentCreateDefinition(customerInvoice, paymentGateWayConnection, customerProfileConnection, tenantPaymentProfile, sessionId, ipAddress, initiatedBy, initiatedBySource);
            }
            return response;
        }
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public IPaymentServiceResult OnCreateTenantPayment(
            ICustomerProfile customerProfile,
            string paymentGatewayType,
            long paymentGatewayConnectionId,
            long tenantPaymentProfileId,
            Dictionary<string, string> paramValues,
            string initiatedBy,
            string initiatedBySource)
        {
            if (customerProfile == null)
            {
                throw new ArgumentException($"{nameof(customerProfile)} is null", nameof(customerProfile));
            }
            if (string.IsNullOrEmpty(paymentGatewayType))
            {
                throw new ArgumentException($"{nameof(paymentGatewayType)} is null or empty", nameof(paymentGatewayType));
            }
            if (paymentGatewayConnectionId <= 0)
            {
                throw new ArgumentException($"{nameof(paymentGatewayConnectionId)} is invalid", nameof(paymentGatewayConnectionId));
            }

            if (paramValues == null)
            {
                throw new ArgumentException($"{nameof(paramValues)} is null", nameof(paramValues));
            }

            if (string.IsNullOrEmpty(initiatedBy))
            {
                throw new ArgumentException($"{nameof(initiatedBy)} is null or empty", nameof(initiatedBy));
            }

            if (string.IsNullOrEmpty(initiatedBySource))
            {
                throw new ArgumentException($"{nameof(initiatedBySource)} is null or empty", nameof(initiatedBySource));
            }

            // Same reflection setup as GetTenantPaymentDefinition, but done before any repository
            // is opened.
            PaymentGatewayType gateWayType = GetPaymentGatewayType(paymentGatewayType);
            var paymentGateWayImplementer = (IPaymentGatewayImplementorService)Activator.CreateInstance(gateWayType.ImplementorServiceType, new object[] { this._factory });
            var customerProfileConnection = (ICustomerProfile)Activator.CreateInstance(gateWayType.CustomerProfileType, new object[] { customerProfile });
            IPaymentGatewayConnectionData paymentGatewayConnectionData;
            // The connection record is read in a short-lived repository that is disposed before
            // CreatePayment runs. The implementor gets the loaded connection plus the raw
            // tenantPaymentProfileId, not a loaded profile.
            using (IPaymentRepository repository = _factory.Create())
            {
                paymentGatewayConnectionData = repository.GetPaymentGatewayConnectionById(paymentGatewayConnectionId);
            }
            return paymentGateWayImplementer.CreatePayment(paymentGatewayConnectionData, customerProfileConnection, tenantPaymentProfileId, paramValues, initiatedBy, initiatedBySource);
        }
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////


        /// <summary>
        /// Pays an invoice with a Stripe token and records the request and response as payment transactions.
        /// </summary>
        public StripePaymentInfoOut PayInvoiceViaStripe(StripeTokenIn stripeTokenIn, string userId, IBillingInvoiceData invoice)
        {
            // A fresh provider is built per call on the billing factory rather than the payment
            // factory.
            var stripeProvider = new StripeServiceProvider(this._billingFactory);

            long invoiceId = invoice.Id;
            string currency = invoice.ISOCurrencySymbol;
            string clientIp = stripeTokenIn.ClientIp;
            string stripeToken = stripeTokenIn.Id;
            // The invoice total is read once here and the same figure goes into every transaction
            // row written below. The charge itself is given the invoice object.
            decimal amount = invoice.GetCurrentInvoiceTotal();

            // One GUID string links the request row to its response or failure row. LogTransaction
            // parses it back with Guid.Parse, which accepts the default format produced by
            // GetTransactionId.
            string transactionId = GetTransactionId();

            StripePaymentInfoOut invoiceOut = new StripePaymentInfoOut();
            string payloadJson = string.Empty;
            try
            {

                payloadJson = GetPayloadJson(transactionId, clientIp, amount, currency, invoiceId);
                // The request row is written before calling Stripe, with IsProcessedSuccessfully
                // false and no processed message. The temporary card id is its reference number.
                LogTransaction(PaymentCommunicationType.OutboundRequest, transactionId, stripeTokenIn.StripeCard.Id, "StripeSaleRequest", amount, false, null, payloadJson, userId, "Tenant");

                StripeCharge stripeCharge = stripeProvider.MakePayment(stripeToken, invoice);

                // The charge's fields are copied onto the output object, so Paid and Status in the
                // response row come from Stripe's answer.
                DataMapper.Map(stripeCharge, invoiceOut);

                // The response payload repeats the request fields and adds the charge's
                // BalanceTransactionId, which is null in the request payload.
                payloadJson = GetPayloadJson(transactionId, clientIp, amount, currency, invoiceId, stripeCharge.BalanceTransactionId);
                // The response row uses the charge source id as its reference rather than the
                // token's card id used in the request row.
                LogTransaction(PaymentCommunicationType.InboundResponse, transactionId, stripeCharge.Source.Id, "StripeSaleResponse", amount, invoiceOut.Paid, invoiceOut.Status, payloadJson, userId, "Tenant");

                return invoiceOut;
            }
            catch (Exception ex)
            {
                // Any exception in the try block lands here and is logged, not rethrown. That
                // includes a failure writing the request row or mapping the charge.
                string exceptionString = $"Error occured while creating Stripe charge. \nException: {ex.ToString()}";
                Log.WriteError("SelbeLix.WAP.Billing.Core", exceptionString);

                // The failure is turned into an unpaid result: Paid false, Status "failed",
                // FailureCode "500", with the exception message. The caller must inspect these
                // fields to detect the failure.
                invoiceOut = new StripePaymentInfoOut
                {
                    Paid = false,
                    Status = "failed",
                    FailureCode = "500",
                    FailureMessage = ex.Message
                };

                payloadJson = GetPayloadJson(transactionId, clientIp, amount, currency, invoiceId);
                // The failure row carries the same transaction id plus the response code and
                // message. An exception thrown while writing it is not caught and leaves the
                // method.
                LogTransaction(PaymentCommunicationType.InboundResponse, transactionId, stripeTokenIn.StripeCard.Id, "StripeSaleResponse", amount, invoiceOut.Paid, invoiceOut.Status, payloadJson, userId, "Tenant", invoiceOut.FailureCode, invoiceOut.FailureMessage);
                return invoiceOut;
            }
        }

        /// <summary>
        /// Maps the card details into Stripe card options, obtains a token from them and charges
        /// the invoice with that token. The charge result is not returned and no transaction rows
        /// are written. Any exception is logged and not rethrown, so the caller cannot tell success
        /// from failure.
        /// </summary>
        public void PayInvoiceViaStripeWithCreditCard(StripeCardOptionsIn cardIn, IBillingInvoiceData invoice)
        {
            var stripeProvider = new StripeServiceProvider(this._billingFactory);

            try
            {
                StripeCreditCardOptions cardOptions = new StripeCreditCardOptions();
                DataMapper.Map(cardIn, cardOptions);
                StripeToken stripeToken = stripeProvider.GetStripePaymentToken(cardOptions);

                StripeCharge stripeCharge = stripeProvider.MakePayment(stripeToken.Id, invoice);
            }
            catch (Exception ex)
            {
                string exceptionString = $"Error occured while creating Stripe charge. \nException: {ex.ToString()}";
                Log.WriteError("SelbeLix.WAP.Billing.Core", exceptionString);
            }
        }

        public string GetAppSettingValue(string group, string key)
        {
            using (ISelbeLixBillingRepository repository = _billingFactory.Create())
            {
                IAppSettingData appSetting = repository.GetAppSetting(group, key);

                // A missing setting comes back as an empty string, not null, so callers cannot
                // distinguish an absent setting from one stored empty.
                return (appSetting != null ? appSetting.Value : string.Empty);
            }
        }

        public PayUMoneySettings GetPayUMoneyConnection()
        {
            using (ISelbeLixBillingRepository repository = _billingFactory.Create())
            {
                // The connection is looked up by the fixed name "PayUMoney". A null result means
                // no such connection is configured and is passed straight back to the caller.
                IPaymentGatewayConnectionData connectionSettings = repository.GetPaymentGatewayConnectionByName("PayUMoney");

                if (connectionSettings == null)
                {
                    return null;
                }

                // The typed connection wrapper exposes the merchant key, salt, redirect URLs and
                // service provider read from the stored connection data. Five of them are copied
                // into a plain settings object.
                PayUMoneyPaymentGatewayConnection payUConnection = new PayUMoneyPaymentGatewayConnection(connectionSettings);

                return new PayUMoneySettings
                {
                    MerchantKey = payUConnection.MerchantKey,
                    MerchantSalt = payUConnection.MerchantSalt,
                    SuccessUrl = payUConnection.SuccessUrl,
                    FailureUrl = payUConnection.FailureUrl,
                    ServiceProvider = payUConnection.ServiceProvider
                };
            }
        }

        private string GetTransactionId()
        {
            // Guid.ToString() with no format argument gives the hyphenated 36-character form that
            // Guid.Parse in LogTransaction reads back.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Each call opens its own payment repository and saves at once. The request row is
        /// therefore persisted even when the charge that follows fails, and a save error surfaces
        /// to the caller. Created and LastUpdated share one UtcNow value, and initiatedBy fills
        /// both audit user fields. GatewayTransactionType is fixed to "sale".
        /// </summary>
        private void LogTransaction(PaymentCommunicationType communicationType, string transactionId, string tempCardId, string transactionType, decimal amount, bool isProcessedSuccessfully, string processedMessage, string payloadJson, string initiatedBy, string initiatedBySource, string responseCode = null, string responseMessage = null)
        {
            using (IPaymentRepository repository = _factory.Create())
            {
                Guid transactionUniqueId = Guid.Parse(transactionId);
                DateTime currentTime = DateTime.UtcNow;

                PaymentTransaction paymentTransaction = new PaymentTransaction
                {
                    PaymentGatewayConnectionId = 0,
                    CommunicationType = communicationType,
                    TenantPaymentProfileId = 0,
                    GatewayTransactionType = "sale",
                    ReferenceNumber = tempCardId,
                    TransactionUniqueId = transactionUniqueId,
                    Amount = amount,
                    TransactionType = transactionType,
                    IsProcessedSuccessfully = isProcessedSuccessfully,
                    ProcessedMessage = processedMessage,
                    ResponseCode = responseCode,
                    ResponseMessage = responseMessage,
                    Payload = payloadJson,
                    Created = currentTime,
                    CreatedBy = initiatedBy,
                    LastUpdated = currentTime,
                    LastUpdatedBy = initiatedBy,
                    CreatedBySource = initiatedBySource
                };
                repository.AddPaymentTransaction(paymentTransaction);
                repository.SaveChanges();
            }
        }

        private string GetPayloadJson(string transactionId, string clientIp, decimal amount, string currency, long invoiceId, string balanceTransactionId = null)
        {
            // Property names come from the anonymous type's variable names. For example, invoice
            // 42 for 12.5 USD with no balance id serializes as
            // {"transactionId":"…","balanceTransactionId":null,"clientIp":"…","invoiceId":42,"amount":12.5,"currency":"USD"}.
            return JsonConvert.SerializeObject(new { transactionId, balanceTransactionId, clientIp, invoiceId, amount, currency });
        }
    }
}
