/*
 * Exposes the CyberSource gateway through the common gateway-implementor interface by handing each
 * call, unchanged, to one of three services: profile creation, profile update and payment. All
 * three are built once in the constructor from the same repository factory and the same decryption
 * purpose key. They therefore read the same stored data and decrypt connection keys in the same
 * way. Profiles and payments each have a pair of calls: one builds the form definition for the
 * browser, and the other handles the values posted back.
 */
using System.Collections.Generic;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.Persistence.Sql;

namespace SelbeLix.Payment.CyberSource.Impl
{
    public class CyberSourcePaymentGatewayImplementorService:IPaymentGatewayImplementorService
    {
        /// <summary>
        /// Purpose string handed to every service; the payment service passes it to
        /// DataProtector.Unprotect when it reads the connection's stored access and security keys.
        /// </summary>
        internal const string DecryptPurposeKey = "3A9E4A02-3AB6-4F4A-9040-5DD0ACE70DB6";

        private readonly CyberSourceUpdatePaymentProfileService updatePaymentProfileService;
        private readonly CyberSourceCreatePaymentProfileService createPaymentProfileService;
        private readonly CyberSourcePaymentService paymentService;
        
        /// <summary>
        /// Building the payment service loads the gateway settings from the factory, so those
        /// settings are read when this class is constructed, not on each call.
        /// </summary>
        public CyberSourcePaymentGatewayImplementorService(IPaymentRepositoryFactory factory)
        {
            createPaymentProfileService = new CyberSourceCreatePaymentProfileService(factory, DecryptPurposeKey);
            updatePaymentProfileService = new CyberSourceUpdatePaymentProfileService(factory, DecryptPurposeKey);
            paymentService = new CyberSourcePaymentService(factory, DecryptPurposeKey);
        }

        public FormDefinition GetPaymentProfileCreateDefinition(IPaymentGatewayConnectionData connectionData, ICustomerProfile customerProfile, string isoCurrencyCode, string ipAddress)
        {
            return createPaymentProfileService.GetPaymentProfileCreateDefinition(connectionData, customerProfile, isoCurrencyCode, ipAddress);
        }

        public IPaymentServiceResult CreatePaymentProfile(IPaymentGatewayConnectionData connectionData, ICustomerProfile profile, Dictionary<string, string> paramValues)
        {
            return createPaymentProfileService.CreatePaymentProfile(connectionData, profile, paramValues);
        }

        /// <summary>
        /// The form built here is what the browser posts to the gateway; CreatePayment later
        /// receives the gateway's reply to that post.
        /// </summary>
        public FormDefinition GetPaymentCreateDefinition(ICustomerInvoice customerInvoice, IPaymentGatewayConnectionData connectionData, ICustomerProfile customerProfile, ITenantPaymentProfileData tenantPaymentProfileData, string sessionId, string ipAddress, string initiatedBy, string initiatedBySource)
        {
            return paymentService.GetPaymentCreateDefinition(customerInvoice, connectionData, customerProfile, tenantPaymentProfileData, sessionId, ipAddress, initiatedBy, initiatedBySource);
        }

        /// <summary>
        /// tenantPaymentProfileId is the stored profile that the reply log and any saved payment
        /// are recorded against.
        /// </summary>
        public IPaymentServiceResult CreatePayment(IPaymentGatewayConnectionData connectionData, ICustomerProfile profile, long tenantPaymentProfileId, Dictionary<string, string> paramValues, string initiatedBy, string initiatedBySource)
        {
            return paymentService.CreatePayment(connectionData, profile, tenantPaymentProfileId, paramValues, initiatedBy, initiatedBySource);
        }

        public FormDefinition GetPaymentProfileUpdateDefinition(IPaymentGatewayConnectionData connectionData, ICustomerProfile customerProfile, ITenantPaymentProfileData tenantPaymentProfileData, 
            string isoCurrencyCode)
        {
            return updatePaymentProfileService.GetPaymentProfileUpdateDefinition(connectionData, customerProfile, tenantPaymentProfileData, isoCurrencyCode);
        }

        public IPaymentServiceResult UpdatePaymentProfile(IPaymentGatewayConnectionData connectionData,
            ICustomerProfile profile, ITenantPaymentProfileData tenantPaymentProfileData, Dictionary<string, string> paramValues)
        {
            return updatePaymentProfileService.UpdatePaymentProfile(connectionData, profile, tenantPaymentProfileData, paramValues);
        } 
    }
}
