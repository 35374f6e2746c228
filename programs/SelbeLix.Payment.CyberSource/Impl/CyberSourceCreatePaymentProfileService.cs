/*
 * Runs the CyberSource hosted-form flow that stores a customer's card as a reusable payment token.
 * GetPaymentProfileCreateDefinition builds a signed set of form fields from a gateway connection
 * and a customer profile, and logs them as an outgoing transaction. The gateway's reply arrives as
 * name/value pairs passed to CreatePaymentProfile. That method logs the reply, then rejects it if
 * the decision is not accept, if data-annotation validation fails, or if the trust check fails.
 * Only when all three pass does it save a credit card payment method and a default tenant payment
 * profile holding the token. Both steps decrypt the connection's stored keys with the purpose key
 * given at construction, and each repository use opens and disposes its own instance from the
 * shared factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Payment.CyberSource.Helpers;
using SelbeLix.Payment.Contracts;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.Contracts.DataContracts;
using System.ComponentModel.DataAnnotations;
using SelbeLix.Payment.Persistence.Sql.Data;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common.Settings;
using System.Globalization;
using SelbeLix.Infra.Common;

namespace SelbeLix.Payment.CyberSource.Impl
{
    public class CyberSourceCreatePaymentProfileService
    {
        /// <summary>
        /// Source of repositories; every method here opens one in a using block for a single unit
        /// of work, so nothing is shared between calls.
        /// </summary>
        private readonly IPaymentRepositoryFactory _factory;
        /// <summary>
        /// Loaded once in the constructor; only its tenant postback URL is read, each time a form
        /// is built.
        /// </summary>
        private readonly PaymentGatewaySettings _paymentGatewaySettings;
        /// <summary>
        /// Log source name used for every error this class writes.
        /// </summary>
        private const string LogSource = "SelbeLix.WAP.Billing.Payments";
        /// <summary>
        /// Stored as the TransactionType of the logged outgoing form request, while the response
        /// constant below marks the logged reply, so the two records can be told apart.
        /// </summary>
        public const string ProfileCreateRequestString = "CyberSourceProfileCreateRequest";
        public const string ProfileCreateResponseString = "CyberSourceProfileCreateResponse";
        /// <summary>
        /// Sent to the gateway as transaction_type and also recorded as the request's gateway
        /// transaction type in the log.
        /// </summary>
        public const string CreateProfileGatewayTransactionType = "create_payment_token";
        /// <summary>
        /// Purpose string passed to every DataProtector.Unprotect call; the connection's access key
        /// and security key are kept protected and are unprotected with this purpose.
        /// </summary>
        private readonly string decryptPurposeKey;

        public CyberSourceCreatePaymentProfileService(IPaymentRepositoryFactory factory, string decryptPurposeKey)
        {
            _factory = factory;
            // Settings are read through the factory once, here, so later changes to them are not
            // seen by this instance.
            _paymentGatewaySettings = PaymentGatewaySettingsHelper.GetPaymentGatewaySettings(_factory);
            this.decryptPurposeKey = decryptPurposeKey;
        }

        /// <summary>
        /// Builds the field list for the gateway's create-token form. Arguments are checked first.
        /// The connection and profile are then wrapped in gateway-specific views and the request
        /// object is filled in. That object is turned into field definitions, which are signed with
        /// the decrypted security key, logged as an outgoing transaction and returned.
        /// </summary>
        public FormDefinition GetPaymentProfileCreateDefinition(IPaymentGatewayConnectionData connectionData, ICustomerProfile profile, string isoCurrencyCode, string ipAddress)
        {
            if (connectionData == null)
            {
                throw new ArgumentException("connection is null", "connectionData");
            }
            if (profile == null)
            {
                throw new ArgumentException("profile is null", "profile");
            }
            // Currency must be exactly three characters: "USD" passes, while "US" or "USDX" throws
            // here.
            if (String.IsNullOrEmpty(isoCurrencyCode) || isoCurrencyCode.Length != 3)
            {
                throw new ArgumentException("isoCurrencyCode is null or empty", "isoCurrencyCode");
            }

            // Wrappers supply the endpoint URL, merchant profile id and protected keys from the
            // connection, and the id, user id and billing details from the customer profile.
            var cyberSourceConnection = new CyberSourcePaymentGatewayConnection(connectionData);
            var cyberSourceProfile = new CyberSourceCustomerProfile(profile);

            // Passed as override_custom_receipt_page, naming where the gateway is to send its
            // result.
            var postbackUrl = _paymentGatewaySettings.PostbackUrlForTenants;

            // UTC time with the separators, T and Z written as literals, in the
            // yyyy-MM-ddTHH:mm:ssZ shape used for signed_date_time.
            var signedDateTime = DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");
            // Comma-separated names of the fields covered by the signature, including
            // signed_field_names itself; unsigned_field_names is sent empty, so a new field that
            // must be signed has to be named here as well.
            var signedFieldNames = "access_key,profile_id,transaction_uuid,signed_field_names,unsigned_field_names,signed_date_time,override_custom_receipt_page,locale,transaction_type,reference_number,amount,currency,bill_to_forename,bill_to_surname,bill_to_company_name,bill_to_address_line1,bill_to_address_line2,bill_to_address_city,bill_to_address_state,bill_to_address_postal_code,bill_to_address_country,bill_to_phone,bill_to_email";
            // Keeps only the language part of the current culture name: "en-GB" gives "en", and a
            // name with no hyphen, such as "fr", is kept whole.
            var locale = CultureInfo.CurrentCulture.Name.Split('-').First();

            // decrypt the access key
            var accessKey = DataProtector.Unprotect(cyberSourceConnection.AccessKey, this.decryptPurposeKey);
            // Reference number is the customer profile's Id, not a generated number, and every
            // shipping value is copied from its billing counterpart, so both addresses are the
            // same.
            var requestData = new CyberSourceProfileCreateRequest
            {
                AccessKey = accessKey,
                MerchantProfileId = cyberSourceConnection.MerchantProfileId,
                TransactionUniqueId = Guid.NewGuid().ToString(),
                SignedFieldNames = signedFieldNames,
                UnSignedFieldNames = string.Empty,
                SignedDateTime = signedDateTime,
                Locale = locale,
                TransactionType = CreateProfileGatewayTransactionType,
                ReferenceNumber = cyberSourceProfile.Id.ToString(),
                Amount = "0", //0.00 is not allowed,  Empty amounts are not allowed.
                Currency = isoCurrencyCode,

                BillingCompany = cyberSourceProfile.BillingCompany,
                BillingFirstName = cyberSourceProfile.BillingFirstName,
                BillingLastName = cyberSourceProfile.BillingLastName,
                BillingAddress1 = cyberSourceProfile.BillingAddress1,
                BillingAddress2 = cyberSourceProfile.BillingAddress2,
                BillingCity = cyberSourceProfile.BillingCity,
                BillingState = cyberSourceProfile.BillingState,
                BillingPostalCode = cyberSourceProfile.BillingPostalCode,
                BillingCountryCode = cyberSourceProfile.BillingCountryCode,
                BillingEmailAddress = cyberSourceProfile.BillingEmailAddress,
                BillingPhoneNumber = cyberSourceProfile.BillingPhoneNumber,

                ShippingCompany = cyberSourceProfile.BillingCompany,
                ShippingFirstName = cyberSourceProfile.BillingFirstName,
                ShippingLastName = cyberSourceProfile.BillingLastName,
                ShippingAddress1 = cyberSourceProfile.BillingAddress1,
                ShippingAddress2 = cyberSourceProfile.BillingAddress2,
                ShippingCity = cyberSourceProfile.BillingCity,
                ShippingState = cyberSourceProfile.BillingState,
                ShippingPostalCode = cyberSourceProfile.BillingPostalCode,
                ShippingCountryCode = cyberSourceProfile.BillingCountryCode,
                ShippingEmailAddress = cyberSourceProfile.BillingEmailAddress,
                ShippingPhoneNumber = cyberSourceProfile.BillingPhoneNumber,

                OverrideCustomReceiptPage = postbackUrl,
                EndPointUrl = cyberSourceConnection.CreateProfileEndpointUrl
            };

            // Field definitions are taken from requestData at this point, so any change to the
            // request must come before this call; this same list is then signed and returned in
            // the form.
            var fieldDefinitions = FieldDefinition.GetFieldDefinitionsForDisplay(typeof(CyberSourceProfileCreateRequest), requestData, null);

            // decrypt the security key
            var securityKey = DataProtector.Unprotect(cyberSourceConnection.SecurityKey, this.decryptPurposeKey);
            // Signs with this connection's decrypted security key; CreatePaymentProfile checks the
            // gateway's reply against the same connection's key.
            CybersourceSignatureHelper.SignFieldNames(fieldDefinitions, securityKey);

            // log transaction 
            LogTransaction(PaymentCommunicationType.Outgoing, ProfileCreateRequestString, connectionData.Id, cyberSourceProfile.UserId, requestData);

            return new FormDefinition()
            {
                FieldDefinitions = fieldDefinitions
            };
        }

        /// <summary>
        /// Handles the gateway's reply to the create-token form, given as posted name/value pairs.
        /// The reply is logged before any check, so rejected replies are recorded too. Then come
        /// the decision check (reason code 904), data-annotation validation (902) and the trust
        /// check (903). Each of these returns a failed result that offers a retry. Only after all
        /// pass are the payment method and tenant profile stored and the logged transaction marked
        /// as processed.
        /// </summary>
        public IPaymentServiceResult CreatePaymentProfile(
                                                            IPaymentGatewayConnectionData connectionData,
                                                            ICustomerProfile customerProfile,
                                                            Dictionary<string, string> paramValues)
        {
            if (connectionData == null)
            {
                throw new ArgumentException("connectionData is null", "connectionData");
            }
            if (customerProfile == null)
            {
                throw new ArgumentException("customerProfile is null", "customerProfile");
            }
            if (paramValues == null)
            {
                throw new ArgumentException("paramValues is null", "paramValues");
            }


            // Parsed reply read by every check below; the raw paramValues go to the trust check
            // alongside it.
            var createProfileResponse = new CyberSourceProfileCreateResponse(paramValues);

            // log the response recieved from cybersource
            var paymentResult = LogTransaction(PaymentCommunicationType.Incoming, ProfileCreateResponseString, connectionData.Id, customerProfile.UserId, createProfileResponse);

            // Check decision
            if (createProfileResponse.Decision.ToLowerInvariant() != "accept")
            {
                // The decision is lowercased before comparing, so "ACCEPT" and "Accept" both
                // continue; any other decision stops here, returning the gateway's own message.
                return new PaymentServiceResult()
                {
                    IsSuccess = false,
                    Decision = "FAILED",
                    ReasonCode = "904",
                    Message = createProfileResponse.Message,
                    ProvideUrlToRetry = true
                };
            }

            // Check validation error
            var validationResult = ValidationHelper.ValidateEntity<CyberSourceProfileCreateResponse>(createProfileResponse);
            if (validationResult.HasError)
            {
                // Gathers every validation message, one per line, for both the error log and the
                // message returned to the caller.
                var sb = new StringBuilder();
                foreach (var error in validationResult.Errors)
                {
                    sb.AppendLine(error.ErrorMessage);
                }

                var logMessage = "Validation failed at the data recieved from Cyber Source while creating a payment profile. ";

                Log.WriteError(LogSource, logMessage + "Connection Name: {0}, Customer UserId: {1}, Error: {2} ", connectionData.Id.ToString(), customerProfile.UserId, sb.ToString());

                // Returned message joins the fixed text and the collected errors with an HTML line
                // break.
                var message = String.Format("{0} <br> Error: {1}", logMessage, sb);
                return new PaymentServiceResult()
                {
                    IsSuccess = false,
                    Decision = "FAILED",
                    ReasonCode = "902",
                    Message = message,
                    ProvideUrlToRetry = true
                };
            }

            // Check the integrity, origin of response from cybersource
            var cscAccessKey = new CyberSourcePaymentGatewayConnection(connectionData);
            // decrypt the security key
            var securityKey = DataProtector.Unprotect(cscAccessKey.SecurityKey, this.decryptPurposeKey);
            // Trust check receives the parsed response, the raw pairs, the factory and the
            // decrypted security key; a false result stops processing before anything is stored.
            if (!CyberSourceCreateProfileValidationHelper.IsTrustedResponse(createProfileResponse, paramValues, this._factory, securityKey))
            {
                return new PaymentServiceResult()
                {
                    IsSuccess = false,
                    Decision = "FAILED",
                    ReasonCode = "903",
                    Message = "CyberSourceProfileResponse verification failed.",
                    ProvideUrlToRetry = true
                };
            }

            // Copies the gateway's decision, reason code and message into the result object; this
            // same object is returned on success and later receives the profile id.
            var result = ProcessProfileResponse(createProfileResponse);

            if (!result.IsSuccess)
            {
                return result;
            }

            // Create payment method
            using (var paymentRepository = _factory.Create())
            {
                // Card details come from the gateway reply: the masked number, card type, scheme
                // and expiry date, plus a readable card type string from the helper.
                var data = new CreditCardPaymentMethodData()
                {
                    AccountNumberMask = createProfileResponse.RequestCardNumber,
                    CardType = createProfileResponse.RequestCardType,
                    CardTypeString = CybersourceCardTypeHelper.GetCardTypeString(createProfileResponse.RequestCardType),
                    CardScheme = createProfileResponse.ScoreCardScheme,
                    ExpiryDate = createProfileResponse.RequestCardExpiryDate,
                    Created = DateTime.UtcNow,
                    CreatedBy = customerProfile.UserId,
                    LastUpdated = DateTime.UtcNow,
                    LastUpdatedBy = customerProfile.UserId,
                };

                var paymentMethod = paymentRepository.AddCreditCardPaymentMethod(data);
                // Saved on its own first, so that the tenant profile built next can reference
                // paymentMethod.Id.
                paymentRepository.SaveChanges();


                // New profile is always marked as default and keeps the gateway's payment token as
                // its gateway user profile identifier, together with the implementation type name
                // and assembly path of CyberSourceTenantPaymentProfile.
                var tenantPaymentProfileData = new TenantPaymentProfileData(
                    new CyberSourceTenantPaymentProfile()
                    {
                        PaymentGatewayConnectionId = connectionData.Id,
                        TenantBasicProfileId = customerProfile.Id,
                        PaymentMethodId = paymentMethod.Id,
                        CurrencyCode = createProfileResponse.Currency,
                        IsDefault = true,
                        PaymentGatewayUserProfileIdentifier = createProfileResponse.PaymentToken,
                        PaymentGatewayImplTypeName = typeof(CyberSourceTenantPaymentProfile).FullName,
                        PaymentGatewayAssemblyPath = typeof(CyberSourceTenantPaymentProfile).Assembly.Location,
                        Created = DateTime.UtcNow,
                        CreatedBy = customerProfile.UserId,
                        LastUpdated = DateTime.UtcNow,
                        LastUpdatedBy = customerProfile.UserId
                    });
                var tenantPaymentProfile = paymentRepository.AddTenantPaymentProfile(tenantPaymentProfileData);

                // Transaction is marked processed only when this save reports at least one written
                // row; otherwise the result still goes back as successful, but with no profile id
                // in Result.
                if (paymentRepository.SaveChanges() > 0)
                {
                    // update payment transaction
                    paymentResult.IsProcessedSuccessfully = true;
                    paymentResult.ProcessedMessage = "Processed Successfully";
                    paymentResult.LastUpdated = DateTime.UtcNow;
                    paymentResult.LastUpdatedBy = customerProfile.UserId;
                    // paymentResult is the record returned by the incoming-log call, so this
                    // update goes to that earlier row through a different repository instance.
                    paymentRepository.UpdateTransaction(paymentResult);
                    paymentRepository.SaveChanges();

                    // Builds a small JSON object by hand; for example, profile id 42 gives
                    // {"TenantPaymentProfileId":"42"}, with the id written as a string.
                    var tenantPaymentProfileResult = string.Format("\"TenantPaymentProfileId\":\"{0}\"", tenantPaymentProfile.Id);
                    result.Result = "{"+tenantPaymentProfileResult+"}";
                }
            }

            return result;
        }

        /// <summary>
        /// Copies decision, reason code and message into a new result. If the decision matches the
        /// name of DecisionType.Accept, ignoring case, the result succeeds with no retry offered.
        /// Any other decision is logged with the reference number, transaction id, transaction type
        /// and billing names, and returns a failure that offers a retry.
        /// </summary>
        private PaymentServiceResult ProcessProfileResponse(CyberSourceProfileCreateResponse profileResponse)
        {
            var result = new PaymentServiceResult()
            {
                Decision = profileResponse.Decision,
                ReasonCode = profileResponse.ReasonCode,
                Message = profileResponse.Message
            };

            if (profileResponse.Decision.Equals(DecisionType.Accept.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                result.IsSuccess = true;
                result.ProvideUrlToRetry = false;
                return result;
            }

            Log.WriteError(
                LogSource,
                "CyberSourceProfileResponse decision failed. Reference Number: {0}, Transaction UUID {1} " +
                "Decision: {2}, Reason Code: {3}, Message: {4}, Transaction Type: {5}, Profile First Name: {6}, Profile Last Name: {7}",
                profileResponse.ReferenceNumber,
                profileResponse.TransactionUniqueId,
                profileResponse.Decision,
                profileResponse.ReasonCode,
                profileResponse.Message,
                profileResponse.TransactionType,
                profileResponse.BillingFirstName,
                profileResponse.BillingLastName
                );

            result.IsSuccess = false;
            result.ProvideUrlToRetry = true;
            return result;
        }

        /// <summary>
        /// Records the outgoing form request as a payment transaction, with the whole request
        /// object serialized as the payload. Guid.Parse is safe to use on the transaction id
        /// because GetPaymentProfileCreateDefinition always fills it from Guid.NewGuid.
        /// </summary>
        private void LogTransaction(PaymentCommunicationType communicationType, string transactionType, long paymentGatewayConnectionId, string userId, CyberSourceProfileCreateRequest profileRequest)
        {
            using (var paymentRepository = _factory.Create())
            {
                var transactionInfoSave = new PaymentTransaction
                {
                    PaymentGatewayConnectionId = paymentGatewayConnectionId,
                    CommunicationType = communicationType,
                    GatewayTransactionType = profileRequest.TransactionType,
                    ReferenceNumber = profileRequest.ReferenceNumber,
                    TransactionUniqueId = Guid.Parse(profileRequest.TransactionUniqueId),
                    TransactionType = transactionType,
                    Payload = JsonConvert.SerializeObject(profileRequest),
                    Created = DateTime.UtcNow,
                    CreatedBy = userId,
                    LastUpdated = DateTime.UtcNow,
                    LastUpdatedBy = userId,
                    CreatedBySource = "Tenant"
                   
                };

                paymentRepository.AddPaymentTransaction(transactionInfoSave);
                paymentRepository.SaveChanges();
            }
        }

        /// <summary>
        /// Response overload: it also stores the reason code, decision and message, and returns the
        /// saved transaction so the caller can update it later. An unparsable transaction id does
        /// not throw; TryParse leaves the empty Guid in its place.
        /// </summary>
        private IPaymentTransaction LogTransaction(
            PaymentCommunicationType communicationType,
            string transactionType,
            long paymentGatewayConnectionId,
            string userId,
            CyberSourceProfileCreateResponse profileResponse)
        {
            IPaymentTransaction result;
            Guid transactionUniqueId;
            Guid.TryParse(profileResponse.TransactionUniqueId, out transactionUniqueId);
            using (var paymentRepository = _factory.Create())
            {
                var transactionInfoSave = new PaymentTransaction
                {
                    PaymentGatewayConnectionId = paymentGatewayConnectionId,
                    CommunicationType = communicationType,
                    GatewayTransactionType = profileResponse.TransactionType,
                    ReferenceNumber = profileResponse.ReferenceNumber,
                    TransactionUniqueId = transactionUniqueId,
                    TransactionType = transactionType,
                    ResponseCode = profileResponse.ReasonCode,
                    ResponseDecision = profileResponse.Decision,
                    ResponseMessage = profileResponse.Message,
                    Payload = JsonConvert.SerializeObject(profileResponse),
                    Created = DateTime.UtcNow,
                    CreatedBy = userId,
                    LastUpdated = DateTime.UtcNow,
                    LastUpdatedBy = userId,
                    CreatedBySource = "Tenant"
                };

                // Record is saved, and its repository disposed, before returning;
                // CreatePaymentProfile later updates this returned object through a new
                // repository.
                result = paymentRepository.AddPaymentTransaction(transactionInfoSave);
                paymentRepository.SaveChanges();
            }
            return result;
        }
    }
}
