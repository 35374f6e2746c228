/*
 * Runs the two halves of a hosted CyberSource sale. GetPaymentCreateDefinition checks its inputs
 * and turns an invoice into a request with line items, device-fingerprint HTML and decrypted keys.
 * It then flattens that request into signed form fields and logs it; the browser posts these
 * fields to the gateway. CreatePayment takes the gateway's posted reply, logs it, and checks it by
 * field validation, signature trust and decision. Only after all checks pass does it store a
 * tenant payment and mark the logged transaction as processed. Each log write and the final save
 * open their own repository from the shared factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Text;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Infra.Common;
using SelbeLix.Payment.Contracts;
using SelbeLix.Payment.Contracts.DataContracts;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.CyberSource.Helpers;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql.Data;
using Newtonsoft.Json;

namespace SelbeLix.Payment.CyberSource.Impl
{
    public class CyberSourcePaymentService
    {
        #region CONSTANTS
        /// <summary>
        /// Source name passed to Log.WriteError for validation and decision failures in this
        /// service.
        /// </summary>
        private const string LogSource = "SelbeLix.WAP.Billing.Payments";

        /// <summary>
        /// Stored as the TransactionType of logged request and reply records, so the two halves of
        /// a sale can be told apart in the transaction log.
        /// </summary>
        public const string SaleRequestString = "CyberSourceSaleRequest";
        public const string SaleResponseString = "CyberSourceSaleResponse";

        /// <summary>
        /// Sent as the transaction type of every request built here, and copied into the request
        /// log's GatewayTransactionType.
        /// </summary>
        public const string Sale = "sale";
        public const string SaleMainCategory = "computer";
        public const string SaleSubCategory1 = "services";
        public const string SaleSubCategory2 = "usage";
        public const string Language = "EN";
        /// <summary>
        /// Default code for every line item; an item whose name contains the tax code gets
        /// LineItemTaxCode instead.
        /// </summary>
        public const string LineItemCode = "metered resource";
        public const string LineItemTaxCode = "tax";
        #endregion

        private readonly IPaymentRepositoryFactory _factory;
        /// <summary>
        /// Read once in the constructor, so postback URLs changed later are not seen by an existing
        /// instance.
        /// </summary>
        private readonly PaymentGatewaySettings _paymentGatewaySettings;
        private readonly string decryptPurposeKey;

        public CyberSourcePaymentService(IPaymentRepositoryFactory factory, string decryptPurposeKey)
        {
            _factory = factory;
            _paymentGatewaySettings = PaymentGatewaySettingsHelper.GetPaymentGatewaySettings(_factory);
            this.decryptPurposeKey = decryptPurposeKey;
        }

        /// <summary>
        /// Throws ArgumentException for a null invoice, connection, profile or payment profile, for
        /// an empty session id or IP address, and for an invoice without a currency symbol.
        /// </summary>
        public FormDefinition GetPaymentCreateDefinition(ICustomerInvoice customerInvoice, IPaymentGatewayConnectionData connectionData,
            ICustomerProfile profile, ITenantPaymentProfileData paymentProfileData, string sessionId, string ipAddress, string initiatedBy, string initiatedBySource)
        {
            var fieldDefinitions = new List<FieldDefinition>();

            if (customerInvoice == null)
            {
                throw new ArgumentException("customerInvoice is null", "customerInvoice");
            }

            if (connectionData == null)
            {
                throw new ArgumentException("connection is null", "connectionData");
            }

            if (profile == null)
            {
                throw new ArgumentException("profile is null", "profile");
            }

            if (paymentProfileData == null)
            {
                throw new ArgumentException("paymentProfile is null", "paymentProfileData");
            }

            if (string.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentException("sessionId is null or empty", "sessionId");
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                throw new ArgumentException("ipAddress is null or empty", "ipAddress");
            }

            if(string.IsNullOrEmpty(customerInvoice.IsoCurrencySymbol))
            { 
                throw new ArgumentException("ISO CurrencySymbol is null or empty on the Invoice");
            }

            var cyberSourcePaymentGatewayConnection =
                new CyberSourcePaymentGatewayConnection(connectionData);

            // Lines with a negative unit price are dropped here, so the line count and the item
            // fields describe only the remaining lines.
            var lineItems = GeneratePaymentLineItems(customerInvoice);

            var signedDateTime = DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'"); //CyberSource IS08601 format
            var currency = customerInvoice.IsoCurrencySymbol; //CyberSource 3 alpha currency code like USD
            // Keeps only the language part of the current culture name, e.g. "en-US" becomes "en".
            var locale = CultureInfo.CurrentCulture.Name.Split('-').First();
            // Invariant culture keeps a dot as the decimal separator whatever the server culture,
            // e.g. 1234.5 is sent as "1234.5".
            var amount = customerInvoice.TotalAmount.ToString(CultureInfo.InvariantCulture);
            var embedHtml = GenerateHtmlForDeviceFingerPrint(sessionId, cyberSourcePaymentGatewayConnection.MerchantId, 
                cyberSourcePaymentGatewayConnection.OrganizationId);
            // The signature covers exactly the fields named here; the per-item field names are
            // appended in the loop below, so this list is complete only after the loop.
            var signedFieldNames =
                "access_key,profile_id,transaction_uuid,signed_field_names,unsigned_field_names,signed_date_time,locale,transaction_type,reference_number,amount,currency,payment_token,consumer_id,customer_ip_address,line_item_count,override_custom_receipt_page";
            // These fields travel with the form but stay outside the signature.
            var unSignedFieldNames =
                "merchant_defined_data14,merchant_defined_data17,merchant_defined_data19,merchant_defined_data21,device_fingerprint_id";

            // The access key is decrypted to go into the form; the security key below is decrypted
            // only for signing and is never placed in the request.
            var accessKey = DataProtector.Unprotect(cyberSourcePaymentGatewayConnection.AccessKey, decryptPurposeKey);
            // This is resolved before the request is built and logged, so an unrecognised source
            // throws without leaving a log record.
            var overRidePostBackUrl = GetCustomReceiptPage(initiatedBySource);

            // The same gateway profile identifier serves as both the payment token and the
            // consumer id. Each form gets a fresh GUID as its transaction id, which the request
            // log later parses back.
            var payment = new CyberSourcePaymentRequest
            {
                AccessKey = accessKey,
                MerchantProfileId = cyberSourcePaymentGatewayConnection.MerchantProfileId,
                TransactionUniqueId = Guid.NewGuid().ToString(),
                SignedFieldNames = signedFieldNames,
                UnSignedFieldNames = unSignedFieldNames,
                SignedDateTime = signedDateTime,
                Locale = locale,
                TransactionType = Sale,
                ReferenceNumber = customerInvoice.Id.ToString(),
                Amount = amount, 
                Currency = currency,
                PaymentToken = paymentProfileData.PaymentGatewayUserProfileIdentifier,
                ConsumerId = paymentProfileData.PaymentGatewayUserProfileIdentifier,
                LineItems = lineItems, 
                LineItemsCount = lineItems.Count.ToString(),
                DeviceFingerPrintId = sessionId, 
                CustomerIpAddress = ipAddress, 
                MainCategory = SaleMainCategory, 
                SubCategory1 = SaleSubCategory1, 
                SubCategory2 = SaleSubCategory2, 
                Language = Language, 
                EndPointUrl = cyberSourcePaymentGatewayConnection.OneClickPayEndpointUrl,
                OverrideCustomReceiptPage = overRidePostBackUrl,
                EmbeddedHtmlInBody = embedHtml
            };
            // Each item's fields are built with the item's zero-based position, e.g. "0" then "1"
            // for two items. Their names are appended to the signed list, and the fields are added
            // ahead of the request's own fields.
            var index = 0;
            while(index < lineItems.Count)
            {
                var itemDefinitions = FieldDefinition.GetFieldDefinitionsForDisplay(typeof (CyberSourcePaymentLineItem),
                    lineItems[index], index.ToString());

                var itemsSignedFieldNames = itemDefinitions.Select(definition => definition.Name).ToList();
                var itemFieldNames = string.Join(",", itemsSignedFieldNames);

                payment.SignedFieldNames += ("," + itemFieldNames);
                fieldDefinitions.AddRange(itemDefinitions);

                index++;
            }

            // This must come after the loop: the request's fields are read only now, so the
            // SignedFieldNames field already carries the item names appended above.
            fieldDefinitions.AddRange(FieldDefinition.GetFieldDefinitionsForDisplay(typeof(CyberSourcePaymentRequest), payment));

            var securityKey = DataProtector.Unprotect(cyberSourcePaymentGatewayConnection.SecurityKey, decryptPurposeKey);
            // Signing runs over the complete field list, item fields and request fields together,
            // so a field added after this call would not be covered.
            CybersourceSignatureHelper.SignFieldNames(fieldDefinitions, securityKey);

            // The request is written to the transaction log through its own repository and saved
            // before the form is returned.
            LogTransaction(PaymentCommunicationType.Request, SaleRequestString, connectionData.Id, initiatedBy, initiatedBySource, paymentProfileData.Id, payment);
            
            return new FormDefinition
            {
                FieldDefinitions = fieldDefinitions
            };
        }

        /// <summary>
        /// Checks run in this order: required arguments, attribute validation of the parsed reply
        /// (reason code 900), signature trust (reason code 901), then the gateway decision. A
        /// tenant payment is stored only for a reply that passes all of them.
        /// </summary>
        public IPaymentServiceResult CreatePayment(IPaymentGatewayConnectionData connectionData, ICustomerProfile profile, long tenantPaymentProfileId,
            Dictionary<string, string> paramValues, string initiatedBy, string initiatedBySource)
        {
            if (connectionData == null)
            {
                throw new ArgumentException("connectionData is null", "connectionData");
            }

            if (profile == null)
            {
                throw new ArgumentException("customerProfile is null", "profile");
            }

            if (paramValues == null)
            {
                throw new ArgumentException("paramValues is null", "paramValues");
            }

            if (string.IsNullOrEmpty(initiatedBy))
            {
                throw new ArgumentException("initiatedBy is null", "initiatedBy");
            }

            if (string.IsNullOrEmpty(initiatedBySource))
            {
                throw new ArgumentException("initiatedBySource is null", "initiatedBySource");
            }

            // The typed reply is built straight from the posted pairs, and every later check and
            // log write works on this one object.
            var paymentResponse = new CyberSourcePaymentResponse(paramValues);
            // The reply is written to the log before validation, so replies that are rejected are
            // still recorded. A missing or malformed transaction id is stored as an empty GUID.
            IPaymentTransaction paymentTransaction = LogTransaction(PaymentCommunicationType.ReponseSuccess, SaleResponseString, connectionData.Id, initiatedBy, initiatedBySource, tenantPaymentProfileId, paymentResponse);

            //Validate all fields of payment response
            var validationResult = ValidationHelper.ValidateEntity(paymentResponse);
            // All validation messages are gathered into one log entry; the caller gets only a
            // fixed message with ProvideUrlToRetry set.
            if (validationResult.HasError)
            {
                var errorMessages = new StringBuilder();

                foreach (var error in validationResult.Errors)
                {
                    errorMessages.AppendLine(error.ErrorMessage);
                }
                var message = "Validation failed at the data recieved from Cyber Source while processing payment.\n";
                Log.WriteError(LogSource, message + "Connection Name: {0}, Customer UserId: {1}, Initiated By: {2}, Initiated By Source: {3}\nError: {4} ",
                    connectionData.Id.ToString(), profile.UserId, initiatedBy, initiatedBySource, errorMessages.ToString());

                return new PaymentServiceResult
                {
                    IsSuccess = false,
                    Decision = "FAILED",
                    ReasonCode = "900",
                    Message = "Validation failed at the data recieved from Cyber Source while processing payment.",
                    ProvideUrlToRetry = true
                };
            }
            var cyberSourceConnection = new CyberSourcePaymentGatewayConnection(connectionData);
            var securityKey = DataProtector.Unprotect(cyberSourceConnection.SecurityKey, decryptPurposeKey);
            // Trust is checked against both the parsed reply and the raw posted values, using the
            // connection's decrypted security key.
            if (!CyberSourcePaymentValidationHelper.IsTrustedResponse(paymentResponse, paramValues, securityKey, _factory))
            {
                return new PaymentServiceResult
                {
                    IsSuccess = false,
                    Decision = "FAILED",
                    ReasonCode = "901",
                    Message = "CyberSource Payment Response verification failed.",
                    ProvideUrlToRetry = true
                };
            }

            // A reply that is not accepted returns the gateway's own decision, reason code and
            // message, and nothing is stored.
            var paymentProcessResult = ProcessPaymentResponse(paymentResponse);
            if (!paymentProcessResult.IsSuccess)
            {
                return paymentProcessResult;
            }

            // The payment and the transaction update share this one repository, which is opened
            // only after every check has passed.
            using (var paymentRepository = _factory.Create())
            {
                //save payment data
                var tenantPayment = new TenantPaymentData(new CyberSourceTenantPayment
                {
                    TenantPaymentProfileId = tenantPaymentProfileId,
                    Amount = Decimal.Parse(paymentResponse.AuthAmount, CultureInfo.InvariantCulture),
                    PaymentGatewayImplTypeName = typeof (CyberSourceTenantPayment).FullName,
                    PaymentGatewayAssemblyPath = typeof (CyberSourceTenantPayment).Assembly.Location,
                    Created = DateTime.UtcNow,
                    CreatedBy = initiatedBy,
                    CreatedSource = initiatedBySource
                });
                // The recorded amount is the reply's authorised amount parsed with invariant
                // culture, not the amount of the original request.
                ITenantPaymentData addedPayment = paymentRepository.AddTenantPayment(tenantPayment);

                //change transaction status
                if (paymentRepository.SaveChanges() > 0)
                {
                    // This runs only when the payment save wrote at least one row; the transaction
                    // logged on receipt is then marked processed through this same repository.
                    paymentTransaction.IsProcessedSuccessfully = true;
                    paymentTransaction.ProcessedMessage = "Processed Successfully";
                    paymentTransaction.LastUpdated = DateTime.UtcNow;
                    paymentTransaction.LastUpdatedBy = initiatedBy;

                    paymentRepository.UpdateTransaction(paymentTransaction);
                    paymentRepository.SaveChanges();
                    // Result becomes a small JSON object holding the new payment id, e.g.
                    // {"TenantPaymentId":"42"}. If the first save wrote nothing, the accepted
                    // result is returned without Result.
                    string paymentId = string.Format("\"TenantPaymentId\":\"{0}\"", addedPayment.Id);
                    paymentProcessResult.Result = "{" + paymentId + "}";
                }
            }

            return paymentProcessResult;
        }

        #region PRIVATE PAYMENT METHODS
        /// <summary>
        /// Matches only "Admin" or "Tenant" exactly, with case; any other value, null included,
        /// throws SelbeLixOpError.
        /// </summary>
        private string GetCustomReceiptPage(string initiatedBySource)
        {
            switch (initiatedBySource)
            {
                case "Admin":
                    return _paymentGatewaySettings.PostbackUrlForAdmins;
                case "Tenant":
                    return _paymentGatewaySettings.PostbackUrlForTenants;
                default:
                    throw new SelbeLixOpError("Unknown Payment Initiation Source: " + initiatedBySource);
            }
        }

        /// <summary>
        /// Returns hidden markup: an inline background, a blank image, a 1x1 Flash object and a
        /// script. All of their URLs carry the organization id and a session id made by prefixing
        /// the merchant id, e.g. merchant "m1" and session "abc" give "m1abc".
        /// </summary>
        private string GenerateHtmlForDeviceFingerPrint(string sessionId, string merchantId, string organizationId)
        {
            var merchantSessionId = merchantId + sessionId;

            var baseUrl = "https://h.online-metrix.net/";

            // Query separators are written as &amp; because these URLs end up inside HTML
            // attributes.
            var firstImageUrl = string.Format(baseUrl + "fp/clear.png?org_id={0}&amp;session_id={1}&amp;m=1", organizationId, merchantSessionId, baseUrl);
            var secondImageUrl = string.Format(baseUrl + "fp/clear.png?org_id={0}&amp;session_id={1}&amp;m=2", organizationId, merchantSessionId);

            var firstFlashUrl = string.Format(baseUrl + "fp/fp.swf?org_id={0}&amp;session_id={1}", organizationId, merchantSessionId);
            var secondFlashUrl = string.Format(baseUrl + "fp/fp.swf?org_id={0}&amp;session_id={1}", organizationId, merchantSessionId);
            var scriptUrl = string.Format(baseUrl + "fp/check.js?org_id={0}&amp;session_id={1}", organizationId, merchantSessionId);
            var html = string.Format("<p style='background:url({0})'></p>" +
                                    "<img src='{1}' alt=''>" +
                                    "<object type='application/x-shockwave-flash' data='{2}' width='1' height='1' id='thm_fp'>   " +
                                        "<param name='movie' value='{3}' /> " +
                                    "</object>" +
                                    "<script src='{4}' type='text/javascript'></script>",
                                    firstImageUrl, secondImageUrl, firstFlashUrl, secondFlashUrl, scriptUrl);
            return html;
        }

        /// <summary>
        /// Lines with a negative unit price are skipped, while zero-priced lines are kept.
        /// </summary>
        private List<CyberSourcePaymentLineItem> GeneratePaymentLineItems(ICustomerInvoice customerInvoice)
        {
            var cyberSourcePaymentLineItemList = new List<CyberSourcePaymentLineItem>();

            foreach (var lineItem in customerInvoice.LineItems)
            {
                if (lineItem.UnitPrice < 0)
                {
                    continue;
                }

                // The cast drops any fractional part of the quantity, e.g. 2.7 is sent as "2".
                var quantity = ((int) lineItem.Quantity).ToString(CultureInfo.InvariantCulture);
                // Rounds to cents with midpoints going away from zero, e.g. 0.125 becomes "0.13".
                var unitPrice = Math.Round(lineItem.UnitPrice, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
                // The invoice line's name fills both Name and Sku.
                var paymentLineItem = new CyberSourcePaymentLineItem(LineItemCode, lineItem.Name, lineItem.Name, quantity, unitPrice);

                // Any name containing "tax" in any letter case, e.g. "Sales Tax", gets the tax
                // code instead of the metered resource code.
                if (lineItem.Name.ToLowerInvariant().Contains(LineItemTaxCode))
                {
                    paymentLineItem.Code = LineItemTaxCode;
                }
                cyberSourcePaymentLineItemList.Add(paymentLineItem);
            }
            return cyberSourcePaymentLineItemList;
        }

        /// <summary>
        /// Process and validate payment response
        /// </summary>
        private PaymentServiceResult ProcessPaymentResponse(CyberSourcePaymentResponse paymentResponse)
        {
            // Decision, reason code and message are copied from the reply whether or not it is
            // accepted.
            var returnResult = new PaymentServiceResult
            {
                Decision = paymentResponse.Decision,
                ReasonCode = paymentResponse.ReasonCode,
                Message = paymentResponse.Message
            };
            
            // The decision is compared with the name of the Accept member, ignoring case, so
            // "ACCEPT" and "accept" both count as success.
            if (paymentResponse.Decision.Equals(DecisionType.Accept.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                returnResult.IsSuccess = true;
                return returnResult;
            }
            
            // Every decision that is not accepted is logged with the reply's reference number,
            // transaction id, payment token and amount before the failure is returned.
            Log.WriteError(LogSource, "CyberSourcePaymentResponse decision failed. Reference Number: {0}, Transaction UUID {1} Decision: {2}, Reason Code: {3}, Message: {4}, Transaction Type: {5}, Payment Token: {6}, Amount: {7}", paymentResponse.ReferenceNumber, paymentResponse.TransactionUniqueId, paymentResponse.Decision, paymentResponse.ReasonCode, paymentResponse.Message, paymentResponse.TransactionType, paymentResponse.PaymentToken, paymentResponse.Amount);
            returnResult.IsSuccess = false;

            return returnResult;
        }
        #endregion

        #region PRIVATE LOG TRANSACTION METHODS
        /// <summary>
        /// Logs an outgoing request through its own repository and saves at once. The amount and
        /// GUID strings were produced here with invariant culture and Guid.NewGuid, so the strict
        /// Parse calls read them back.
        /// </summary>
        private void LogTransaction(PaymentCommunicationType communicationType, string transactionType, long paymentGatewayConnectionId, string initiatedBy, string initiatedBySource, long tenantPaymentProfileId, CyberSourcePaymentRequest paymentRequest)
        {
            using (IPaymentRepository paymentRepository = _factory.Create())
            {
                var paymentTransaction = new PaymentTransaction
                {
                    PaymentGatewayConnectionId = paymentGatewayConnectionId,
                    Amount = Decimal.Parse(paymentRequest.Amount, CultureInfo.InvariantCulture),
                    TenantPaymentProfileId = tenantPaymentProfileId,
                    CommunicationType = communicationType,
                    GatewayTransactionType = paymentRequest.TransactionType,
                    ReferenceNumber = paymentRequest.ReferenceNumber,
                    TransactionUniqueId = Guid.Parse(paymentRequest.TransactionUniqueId),
                    TransactionType = transactionType,
                    Payload = JsonConvert.SerializeObject(paymentRequest),
                    Created = DateTime.UtcNow,
                    CreatedBy = initiatedBy,
                    LastUpdated = DateTime.UtcNow,
                    LastUpdatedBy = initiatedBy,
                    CreatedBySource = initiatedBySource
                };
                paymentRepository.AddPaymentTransaction(paymentTransaction);
                paymentRepository.SaveChanges();
            }
        }

        /// <summary>
        /// Logs a received reply through its own repository and returns the added transaction, so
        /// CreatePayment can later mark it processed through a different repository.
        /// </summary>
        private IPaymentTransaction LogTransaction(PaymentCommunicationType communicationType, string transactionType, long paymentGatewayConnectionId, string initiatedBy, string initiatedBySource, long tenantPaymentProfileId, CyberSourcePaymentResponse profileResponse)
        {
            IPaymentTransaction paymentTransaction;
            using (IPaymentRepository paymentRepository = _factory.Create())
            {
                decimal authorizedAmount;
                // A missing or unparseable authorised amount is stored as zero.
                decimal.TryParse(profileResponse.AuthAmount, NumberStyles.Number, CultureInfo.InvariantCulture, out authorizedAmount);

                Guid guid;
                Guid.TryParse(profileResponse.TransactionUniqueId, out guid);
                // The parsed reply is serialised in full as the payload, while the reason code,
                // decision and message also get their own columns.
                var payload = JsonConvert.SerializeObject(profileResponse);

                // One timestamp fills both Created and LastUpdated, so a freshly logged reply
                // shows equal values.
                var created = DateTime.UtcNow;

                var paymentTransRequest = new PaymentTransaction
                {
                    PaymentGatewayConnectionId = paymentGatewayConnectionId,
                    CommunicationType = communicationType,

                    TenantPaymentProfileId = tenantPaymentProfileId,
                    GatewayTransactionType = profileResponse.TransactionType,

                    ReferenceNumber = profileResponse.ReferenceNumber,
                    TransactionUniqueId = guid,
                    Amount = authorizedAmount,
                    TransactionType = transactionType,

                    ResponseCode = profileResponse.ReasonCode,
                    ResponseDecision = profileResponse.Decision,
                    ResponseMessage = profileResponse.Message,

                    Payload = payload,
                    Created = created,
                    CreatedBy = initiatedBy,
                    LastUpdated = created,
                    LastUpdatedBy = initiatedBy,
                    CreatedBySource = initiatedBySource
                };

                paymentTransaction = paymentRepository.AddPaymentTransaction(paymentTransRequest);
                paymentRepository.SaveChanges();
            }
            return paymentTransaction;
        }
        #endregion
    }
}
