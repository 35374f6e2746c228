/*
 * Builds the signed form fields that a browser posts to CyberSource to update a stored payment
 * token, then handles the values CyberSource posts back. GetPaymentProfileUpdateDefinition fills a
 * request object, turns it into field definitions, signs them with the decrypted security key, and
 * logs the request before returning the form. UpdatePaymentProfile wraps the posted values in a
 * response object and logs it first. It then checks field validation, the signature and the
 * decision, and only then writes the card method and the tenant profile and marks the logged
 * response as processed. Each database step opens its own repository from the shared factory and
 * saves on its own.
 */
using SelbeLix.Infra.Common;
using SelbeLix.Payment.Contracts;
using SelbeLix.Payment.Contracts.DataContracts;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.CyberSource.Helpers;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
namespace SelbeLix.Payment.CyberSource.Impl
{
    /// <summary>
    /// Keeps no per-call state: the factory, the gateway settings and the key purpose are fixed at
    /// construction and shared by every call.
    /// </summary>
    public class CyberSourceUpdatePaymentProfileService
    {
        /// <summary>
        /// Source name passed to every Log.WriteError call in this class.
        /// </summary>
        private const string LogSource = "SelbeLix.WAP.Billing.Payments";
        /// <summary>
        /// Stored as TransactionType on logged rows, so request rows and response rows for the same
        /// transaction_uuid can be told apart.
        /// </summary>
        public const string ProfileUpdateRequestString = "CyberSourceProfileUpdateRequest";
        public const string ProfileUpdateResponseString = "CyberSourceProfileUpdateResponse";
        /// <summary>
        /// Sent to the gateway as the transaction_type form field.
        /// </summary>
        public const string UpdateProfileGatewayTransactionType = "update_payment_token";

        private readonly IPaymentRepositoryFactory _factory;
        private readonly PaymentGatewaySettings _paymentGatewaySettings;
        /// <summary>
        /// Passed as the purpose argument every time the stored access key or security key is
        /// unprotected.
        /// </summary>
        private readonly string decryptPurposeKey;

        public CyberSourceUpdatePaymentProfileService(IPaymentRepositoryFactory factory, string decryptPurposeKey)
        {
            _factory = factory;
            // Read once here, so an instance keeps using the postback URL that was current when it
            // was built.
            _paymentGatewaySettings = PaymentGatewaySettingsHelper.GetPaymentGatewaySettings(_factory);
            this.decryptPurposeKey = decryptPurposeKey;
        }

        /// <summary>
        /// Throws ArgumentException for any null argument or a currency code that is not exactly
        /// three characters. Returns the signed fields, which are also recorded as a
        /// RequestToGateway transaction.
        /// </summary>
        public FormDefinition GetPaymentProfileUpdateDefinition(IPaymentGatewayConnectionData connectionData, ICustomerProfile profile, ITenantPaymentProfileData tenantPaymentProfileData, string isoCurrencyCode)
        {
            if (connectionData == null)
            {
                throw new ArgumentException("connection is null", "connectionData");
            }
            if (profile == null)
            {
                throw new ArgumentException("profile is null", "profile");
            }
            if (tenantPaymentProfileData == null)
            {
                throw new ArgumentException("tenantPaymentProfileData is null", "tenantPaymentProfileData");
            }
            // The length check also rejects non-empty codes such as "US" or "EURO", even though
            // the message speaks only of null or empty.
            if (string.IsNullOrEmpty(isoCurrencyCode) || isoCurrencyCode.Length != 3)
            {
                throw new ArgumentException("isoCurrencyCode is null or empty", "isoCurrencyCode");
            }

            var connection = new CyberSourcePaymentGatewayConnection(connectionData);
            var customerProfile = new CyberSourceCustomerProfile(profile);

            // The quoted literals fix the separators, so the result is always a seconds-precision
            // UTC stamp ending in Z, whatever the current culture's separators are.
            var signedDateTime = DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");
            // The gateway computes its signature over exactly these fields in this order, so a
            // field added to the request but not listed here goes unsigned. unsigned_field_names
            // is listed but sent empty.
            const string signedFieldNames = "access_key,profile_id,transaction_uuid,signed_field_names,unsigned_field_names,signed_date_time,locale,transaction_type,reference_number,allow_payment_token_update,payment_token,override_custom_receipt_page";
            // Keeps only the language part of the culture name: "en-US" gives "en". Under the
            // invariant culture the name is empty, and the locale is then an empty string.
            string locale = CultureInfo.CurrentCulture.Name.Split('-').First();
            // The access key is stored protected and only unprotected here to be placed in the
            // form.
            string accessKey = DataProtector.Unprotect(connection.AccessKey, decryptPurposeKey);
            var postbackUrl = _paymentGatewaySettings.PostbackUrlForTenants;
            var profileUpdateRequest = new CyberSourceProfileUpdateRequest
            {
                AccessKey = accessKey,
                MerchantProfileId = connection.MerchantProfileId,
                TransactionUniqueId = Guid.NewGuid().ToString(),
                SignedFieldNames = signedFieldNames,
                UnSignedFieldNames = string.Empty,
                SignedDateTime = signedDateTime,
                Locale = locale,
                TransactionType = UpdateProfileGatewayTransactionType,
                ReferenceNumber = customerProfile.Id.ToString(),
                AllowPaymentTokenUpdate = true,
                PaymentToken = tenantPaymentProfileData.PaymentGatewayUserProfileIdentifier,
                OverrideCustomReceiptPage = postbackUrl,
                EndPointUrl = connection.UpdateProfileEndpointUrl
            };

            // Builds the display fields from the request object's properties. Every field must be
            // set before this point, because the signature below covers these definitions.
            var fieldDefinitions = FieldDefinition.GetFieldDefinitionsForDisplay(typeof(CyberSourceProfileUpdateRequest), profileUpdateRequest);

            var securityKey = DataProtector.Unprotect(connection.SecurityKey, decryptPurposeKey);
            // Signing works on the finished field list, so it must run after the definitions are
            // built and before they are returned.
            CybersourceSignatureHelper.SignFieldNames(fieldDefinitions, securityKey);

            // Logged before returning so that a request row exists even if the browser never posts
            // back. Guid.Parse cannot fail here, because the id came from Guid.NewGuid.
            LogTransaction(PaymentCommunicationType.RequestToGateway, ProfileUpdateRequestString, connectionData.Id, customerProfile.UserId, tenantPaymentProfileData.Id, profileUpdateRequest);

            return new FormDefinition
            {
                FieldDefinitions = fieldDefinitions
            };
        }

        /// <summary>
        /// Takes the gateway's posted form values as paramValues. Every outcome returns a
        /// PaymentServiceResult. Validation and signature failures set ProvideUrlToRetry, and a
        /// non-accept decision is passed through from ProcessProfileResponse.
        /// </summary>
        public IPaymentServiceResult UpdatePaymentProfile(IPaymentGatewayConnectionData connectionData, ICustomerProfile customerProfile, ITenantPaymentProfileData tenantPaymentProfileData, Dictionary<string, string> paramValues)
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


            // 1) Capture all the response data in a strongly typed object to do the validation.
            var profileResponse = new CyberSourceProfileUpdateResponse(paramValues);

            // 2) Log the response transaction and save it in the db 
            var txnResponse = LogTransaction(PaymentCommunicationType.ResponseFromGateway, ProfileUpdateResponseString, connectionData.Id, customerProfile.UserId, profileResponse);

            // 3) Validate the response to check if all column values are valid.
            var responseValidationResult = ValidationHelper.ValidateEntity<CyberSourceProfileUpdateResponse>(profileResponse);
            // Each failed validation is written on its own line, and the combined text goes to
            // both the log and the returned message.
            if (responseValidationResult.HasError)
            {
                var validationResults = new StringBuilder();
                foreach (var validationResult in responseValidationResult.Errors)
                {
                    validationResults.AppendLine(validationResult.ErrorMessage);
                }

                var logMessage = "Validation failed at the data recieved from Cyber Source while updating the payment profile. ";
                Log.WriteError(LogSource, logMessage + "Connection Name: {0}, Customer UserId: {1}, Error: {2} ", connectionData.Id.ToString(), customerProfile.UserId, validationResults.ToString());

                // The message carries an HTML line break, so the caller is expected to render it
                // as HTML.
                var displayMessage = string.Format("{0} <br> Error: {1}", logMessage, validationResults);
                // Reason code 902 marks a field-validation failure and 903 a signature failure, so
                // callers can tell these two local rejections apart from gateway reason codes.
                return new PaymentServiceResult
                {
                    IsSuccess = false,
                    Decision = "FAILED",
                    ReasonCode = "902",
                    Message = displayMessage,
                    ProvideUrlToRetry = true
                };

            }

            // 4) Verify that the response is coming from the trusted peer CyberSource and does not contain any malformed data.
            //    It should contain all the field names that we had signed with secret key during the form definition stage.       
            var connection = new CyberSourcePaymentGatewayConnection(connectionData);
            // The same purpose key as in the request path is used, so the signature is checked
            // with the same secret that signed the form.
            var securitykey = DataProtector.Unprotect(connection.SecurityKey, decryptPurposeKey);
            // The helper gets both the typed response and the raw posted dictionary, so the check
            // can cover the posted values as well as the parsed ones.
            if (!CyberSourceUpdateProfileValidationHelper.IsTrustedResponse(profileResponse, paramValues, _factory, securitykey))
            {
                return new PaymentServiceResult
                {
                    IsSuccess = false,
                    Decision = "FAILED",
                    ReasonCode = "903",
                    Message = "CyberSourceProfileResponse verification failed.",
                    ProvideUrlToRetry = true
                };
            }

            // 5) Check if the profile was a success.          
            var paymentServiceResult = ProcessProfileResponse(profileResponse);
            // On a non-accept decision no data is written, and the logged response row stays
            // unmarked as processed.
            if (!paymentServiceResult.IsSuccess)
            {
                return paymentServiceResult;
            }

            // The card method and the tenant profile are written in one repository scope, but each
            // has its own SaveChanges.
            using (var repository = _factory.Create())
            {
                //Update the credit card payment method
                var creditCardPaymentMethod = new CreditCardPaymentMethodData
                {
                    Id = tenantPaymentProfileData.PaymentMethodId,
                    AccountNumberMask = profileResponse.RequestCardNumber,
                    CardType = profileResponse.RequestCardType,
                    CardTypeString = CybersourceCardTypeHelper.GetCardTypeString(profileResponse.RequestCardType),
                    CardScheme = profileResponse.ScoreCardScheme,
                    ExpiryDate = profileResponse.RequestCardExpiryDate,
                    Created = DateTime.UtcNow,
                    CreatedBy = customerProfile.UserId,
                    LastUpdated = DateTime.UtcNow,
                    LastUpdatedBy = customerProfile.UserId
                };

                // Saved first so that ccPaymentMethod.Id is known before the tenant profile
                // references it.
                var ccPaymentMethod = repository.UpdateCreditCardPaymentMethod(creditCardPaymentMethod);
                repository.SaveChanges();

                // Uses the token returned by the gateway when one is present; if payment_token is
                // empty or null, it falls back to the token echoed from the request.
                var paymentToken = string.IsNullOrEmpty(profileResponse.PaymentToken) ? profileResponse.RequestPaymentToken : profileResponse.PaymentToken;

                // Update the tenant profile with the addtional information 
                var implementationType = typeof(CyberSourceTenantPaymentProfile);
                // A full replacement profile is built. Created and CreatedBy are copied from the
                // existing data so that the update keeps the original creation record, and the
                // implementation type and assembly location are recorded for later loading.
                var tenantPaymentProfileDataUpdate = new TenantPaymentProfileData(new CyberSourceTenantPaymentProfile
                {
                    Id = tenantPaymentProfileData.Id,
                    PaymentGatewayConnectionId = connectionData.Id,
                    TenantBasicProfileId = customerProfile.Id,
                    PaymentMethodId = ccPaymentMethod.Id,
                    CurrencyCode = profileResponse.Currency,
                    IsDefault = true, // This is default to true for now. Later on with multiple profiles, we need to just unmark the previous default profile. 
                    PaymentGatewayUserProfileIdentifier = paymentToken, // In CyberSource this is a Subscription Id.
                    PaymentGatewayImplTypeName = implementationType.FullName,
                    PaymentGatewayAssemblyPath = implementationType.Assembly.Location,
                    Created = tenantPaymentProfileData.Created,
                    CreatedBy = tenantPaymentProfileData.CreatedBy,
                    LastUpdated = DateTime.UtcNow, // Override the new last updated time. Update part happened just now.
                    LastUpdatedBy = customerProfile.UserId
                });

                var tenantPaymentProfileDataResponse = repository.UpdateTenantPaymentProfile(tenantPaymentProfileDataUpdate);

                // The logged response is marked as processed, and Result is filled, only when this
                // save reports changed rows. If zero rows change, the method still returns success
                // but with no Result.
                if (repository.SaveChanges() > 0)
                {
                    txnResponse.IsProcessedSuccessfully = true;
                    txnResponse.ProcessedMessage = "Processed Successfully";
                    txnResponse.LastUpdated = DateTime.UtcNow;
                    txnResponse.LastUpdatedBy = customerProfile.UserId;

                    repository.UpdateTransaction(txnResponse);
                    repository.SaveChanges();

                    // Builds a small JSON object by hand. For example, a profile id of 42 becomes
                    // {"TenantPaymentProfileId":"42"}, with the id as a string.
                    var propertySnippet = string.Format("\"TenantPaymentProfileId\":\"{0}\"", tenantPaymentProfileDataResponse.Id);
                    paymentServiceResult.Result = "{" + propertySnippet + "}";
                }
            }

            return paymentServiceResult;
        }

        /// <summary>
        /// Copies the decision, reason code and message through unchanged, and decides success only
        /// from the decision text.
        /// </summary>
        private PaymentServiceResult ProcessProfileResponse(CyberSourceProfileUpdateResponse profileResponse)
        {
            var paymentServiceResult = new PaymentServiceResult
            {
                Decision = profileResponse.Decision,
                ReasonCode = profileResponse.ReasonCode,
                Message = profileResponse.Message,

            };

            // Compares against the enum name "Accept" without regard to case, so "ACCEPT" and
            // "accept" both count as success.
            if (profileResponse.Decision.Equals(DecisionType.Accept.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                paymentServiceResult.IsSuccess = true;
                paymentServiceResult.ProvideUrlToRetry = false;
                return paymentServiceResult;
            }

            // if not accepted return default error parameters.
            Log.WriteError(LogSource, "CyberSourceProfileResponse decision failed. Reference Number: {0}, Transaction UUID {1} Decision: {2}, Reason Code: {3}, Message: {4}, Transaction Type: {5}, Profile First Name: {6}, Profile Last Name: {7}",
                profileResponse.ReferenceNumber, profileResponse.TransactionUniqueId, profileResponse.Decision, profileResponse.ReasonCode, profileResponse.Message,
                profileResponse.TransactionType, profileResponse.BillingFirstName, profileResponse.BillingLastName);

            // ProvideUrlToRetry is set for rejected decisions, so the caller can offer the update
            // form again.
            paymentServiceResult.IsSuccess = false;
            paymentServiceResult.ProvideUrlToRetry = true;
            return paymentServiceResult;
        }

        #region private methods

        /// <summary>
        /// Writes the outgoing request as its own transaction row and saves at once. The full
        /// request, access key included, is serialized into Payload.
        /// </summary>
        private void LogTransaction(PaymentCommunicationType communicationType, string transactionType, long paymentGatewayConnectionId, string userId, long tenantPaymentProfileId, CyberSourceProfileUpdateRequest profileUpdateRequest)
        {

            using (var repository = _factory.Create())
            {
                var transaction = new PaymentTransaction
                {
                    PaymentGatewayConnectionId = paymentGatewayConnectionId,
                    CommunicationType = communicationType,
                    GatewayTransactionType = profileUpdateRequest.TransactionType,
                    ReferenceNumber = profileUpdateRequest.ReferenceNumber,
                    TransactionUniqueId = Guid.Parse(profileUpdateRequest.TransactionUniqueId),
                    TenantPaymentProfileId = tenantPaymentProfileId,
                    TransactionType = transactionType,
                    Payload = JsonConvert.SerializeObject(profileUpdateRequest),
                    Created = DateTime.UtcNow,
                    CreatedBy = userId,
                    LastUpdated = DateTime.UtcNow,
                    LastUpdatedBy = userId,
                    CreatedBySource = "Tenant"
                };
                repository.AddPaymentTransaction(transaction);
                repository.SaveChanges();
            }
        }

        /// <summary>
        /// Saves the incoming response at once and returns the added row, so UpdatePaymentProfile
        /// can later mark it processed in another repository scope.
        /// </summary>
        private IPaymentTransaction LogTransaction(PaymentCommunicationType communicationType, string transactionType, long paymentGatewayConnectionId, string userId, CyberSourceProfileUpdateResponse profileResponse)
        {
            IPaymentTransaction responseTransaction;
            Guid transactionUniqueId;
            // When transaction_uuid is missing or malformed, TryParse leaves Guid.Empty, so the
            // response is still logged rather than throwing.
            Guid.TryParse(profileResponse.TransactionUniqueId, out transactionUniqueId);
            using (var repository = _factory.Create())
            {

                var transaction = new PaymentTransaction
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
                responseTransaction = repository.AddPaymentTransaction(transaction);
                repository.SaveChanges();
            }

            return responseTransaction;
        }
        #endregion

    }
}
