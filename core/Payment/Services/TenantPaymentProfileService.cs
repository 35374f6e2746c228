/*
 * Drives the creation and update of tenant payment profiles by handing each request to the gateway
 * plugin that the caller names. Each operation checks its arguments and finds the plugin by short
 * name in the shared list. It then creates the plugin's implementor service, passing it the
 * repository factory, and wraps the caller's customer profile in the plugin's own customer profile
 * type. Next it loads the stored gateway connection, plus the stored payment profile for updates.
 * The Get...Definition methods return the form the plugin builds, and the On... methods pass the
 * submitted form values to the plugin and return its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.Persistence.Sql;
using System.Linq.Expressions;
using SelbeLix.Payment.Persistence.Sql.Data;

namespace SelbeLix.Payment.Services
{
    public class TenantPaymentProfileService : AdminTenantServiceBase, ITenantPaymentProfileService
    {
        public TenantPaymentProfileService(IPaymentRepositoryFactory factory)
            : base(factory)
        {
        }

        /// <summary>
        /// Option values are full type names of each plugin's tenant payment profile class, not the
        /// short names that the other methods here take as paymentGatewayType.
        /// </summary>
        public FieldDefinition GetSupportedPaymentProfileTypes()
        {
            var paymentProfileTypesResult = new FieldDefinition
            {
                Name = "PaymentProfileTypes",
                Type = typeof(List<Contracts.DataContracts.PaymentGatewayType>),
                DisplayName = "Payment Profile Types",
                HelpText = "Configured Payment Profile Types",
                IsEditable = true,
                IsRequired = true,
                RenderType = Contracts.Attributes.RenderType.SingleBox,
                IsSensitiveData = false,
                MaxLength = -1,
                FieldType = FieldType.List,
                Options = new List<FieldOption>()
            };

            // A null list, which is possible because the static setter is public, yields an empty
            // option list rather than an exception.
            if (SupportedPaymentGatewayTypes == null)
                return paymentProfileTypesResult;

            foreach (var pgType in SupportedPaymentGatewayTypes)
            {
                // Plugins whose assembly has no tenant payment profile type are left out of the
                // options.
                if (pgType.TenantPaymentProfileType == null)
                    continue;

                var option = new FieldOption(pgType.Name, pgType.TenantPaymentProfileType.FullName);
                paymentProfileTypesResult.Options.Add(option);
            }

            return paymentProfileTypesResult;
        }

        public FormDefinition GetTenantPaymentProfileCreateDefinition(ICustomerProfile customerProfile, string paymentGatewayType, long paymentGatewayConnectionId, string isoCurrencyCode, string ipAddress)
        {
            if (customerProfile == null)
                throw new ArgumentException("customerProfile is null or empty", "customerProfile");
            if (string.IsNullOrEmpty(paymentGatewayType))
                throw new ArgumentException("paymentGatewayType is null or empty", "paymentGatewayType");
            if (paymentGatewayConnectionId <= 0)
                throw new ArgumentException("paymentGatewayConnectionId is invalid", "paymentGatewayConnectionId");
            // The currency code must be exactly three characters: "USD" passes, while "US" or an
            // empty string throws; ipAddress is not checked.
            if (string.IsNullOrEmpty(isoCurrencyCode) || isoCurrencyCode.Length != 3)
                throw new ArgumentException("isoCurrencyCode is null or empty", "isoCurrencyCode");

            // The lookup matches the short name, ignoring case, against names derived from the
            // plugin class names.
            var pgType = GetPaymentGatewayType(paymentGatewayType);

            using (var paymentRepository = _factory.Create())
            {
                // Activator picks the constructor that takes the repository factory, so the plugin
                // service can open its own repositories.
                var implementorService = (IPaymentGatewayImplementorService)Activator.CreateInstance(pgType.ImplementorServiceType, _factory);

                // The plugin's customer profile class is built from the caller's profile through a
                // constructor that accepts it.
                var customerProfileData = (ICustomerProfile)Activator.CreateInstance(pgType.CustomerProfileType, customerProfile);

                var paymentGateWayConnectionData = paymentRepository.GetPaymentGatewayConnectionById(paymentGatewayConnectionId);

                // The plugin builds the form inside the using block, so the repository stays open
                // while it runs.
                return implementorService.GetPaymentProfileCreateDefinition(paymentGateWayConnectionData, customerProfileData, isoCurrencyCode, ipAddress);
            }
        }

        /// <summary>
        /// Unlike the definition methods there is no currency check here; paramValues must be
        /// non-null, but an empty dictionary is accepted.
        /// </summary>
        public IPaymentServiceResult OnCreateTenantPaymentProfile(ICustomerProfile customerProfile, string paymentGatewayType, long paymentGatewayConnectionId, Dictionary<string, string> paramValues)
        {
            if (customerProfile == null)
                throw new ArgumentException("customerProfile is null or empty", "customerProfile");
            if (string.IsNullOrEmpty(paymentGatewayType))
                throw new ArgumentException("paymentGatewayType is null or empty", "paymentGatewayType");
            if (paymentGatewayConnectionId <= 0)
                throw new ArgumentException("paymentGatewayConnectionId is invalid", "paymentGatewayConnectionId");
            if (paramValues == null)
                throw new ArgumentException("paramValues is null", "paramValues");

            var pgType = GetPaymentGatewayType(paymentGatewayType);
            // The plugin service and customer profile are created before storage is opened, so a
            // failure creating either one happens before any repository work.
            var implementorService = (IPaymentGatewayImplementorService)Activator.CreateInstance(pgType.ImplementorServiceType, _factory);

            var customerProfileData = (ICustomerProfile)Activator.CreateInstance(pgType.CustomerProfileType, customerProfile);

            IPaymentGatewayConnectionData paymentGateWayConnectionData;
            // The repository is disposed before the plugin call, so it is not held open while the
            // profile is created on the provider.
            using (var paymentRepository = _factory.Create())
            {
                paymentGateWayConnectionData = paymentRepository.GetPaymentGatewayConnectionById(paymentGatewayConnectionId);
            }

            // create payment profile on the provider
            return implementorService.CreatePaymentProfile(paymentGateWayConnectionData, customerProfileData, paramValues);
        }

        public FormDefinition GetTenantPaymentProfileUpdateDefinition(ICustomerProfile customerProfile, string paymentGatewayType, long paymentGatewayConnectionId, long tenantPaymentProfileId, string isoCurrencyCode, string ipAddress)
        {
            if (customerProfile == null)
                throw new ArgumentException("customerProfile is null or empty", "customerProfile");
            if (string.IsNullOrEmpty(paymentGatewayType))
                throw new ArgumentException("paymentGatewayType is null or empty", "paymentGatewayType");
            if (paymentGatewayConnectionId <= 0)
                throw new ArgumentException("paymentGatewayConnectionId is invalid", "paymentGatewayConnectionId");
            // Updates also require a positive id for the stored payment profile.
            if (tenantPaymentProfileId <= 0)
                throw new ArgumentException("tenantPaymentProfileId is invalid", "tenantPaymentProfileId");
            if (string.IsNullOrEmpty(isoCurrencyCode) || isoCurrencyCode.Length != 3)
                throw new ArgumentException("isoCurrencyCode is null or empty", "isoCurrencyCode");

            var pgType = GetPaymentGatewayType(paymentGatewayType);

            using (var paymentRepository = _factory.Create())
            {
                var implementorService = (IPaymentGatewayImplementorService)Activator.CreateInstance(pgType.ImplementorServiceType, _factory);

                var customerProfileData = (ICustomerProfile)Activator.CreateInstance(pgType.CustomerProfileType, customerProfile);

                // The stored profile and the connection are read through the same repository
                // instance.
                var tenantPaymentProfileData = paymentRepository.GetTenantPaymentProfileById(tenantPaymentProfileId);

                var paymentGateWayConnectionData = paymentRepository.GetPaymentGatewayConnectionById(paymentGatewayConnectionId);

                return implementorService.GetPaymentProfileUpdateDefinition(paymentGateWayConnectionData, customerProfileData, tenantPaymentProfileData, isoCurrencyCode);
            }
        }

        /// <summary>
        /// Only the Id of tenantPaymentProfile is used, to locate the stored record; the argument
        /// itself is not passed to the plugin.
        /// </summary>
        public IPaymentServiceResult OnUpdateTenantPaymentProfile(ICustomerProfile customerProfile, ITenantPaymentProfile tenantPaymentProfile, string paymentGatewayType, long paymentGatewayConnectionId, Dictionary<string, string> paramValues)
        {
            if (customerProfile == null)
                throw new ArgumentException("customerProfile is null or empty", "customerProfile");
            if (tenantPaymentProfile == null)
                throw new ArgumentException("tenantPaymentProfile is null or empty", "tenantPaymentProfile");
            if (string.IsNullOrEmpty(paymentGatewayType))
                throw new ArgumentException("paymentGatewayType is null or empty", "paymentGatewayType");
            if (paymentGatewayConnectionId <= 0)
                throw new ArgumentException("paymentGatewayConnectionId is invalid", "paymentGatewayConnectionId");
            if (paramValues == null)
                throw new ArgumentException("paramValues is null", "paramValues");

            var pgType = GetPaymentGatewayType(paymentGatewayType);

            IPaymentGatewayConnectionData paymentGateWayConnectionData;
            var implementorService = (IPaymentGatewayImplementorService)Activator.CreateInstance(pgType.ImplementorServiceType, _factory);
            var customerProfileData = (ICustomerProfile)Activator.CreateInstance(pgType.CustomerProfileType, customerProfile);
            // This stays null if no stored profile has the given Id, and in that case null is
            // passed on to the plugin.
            ITenantPaymentProfileData paymentProfileData = null;

            using (var paymentRepository = _factory.Create())
            {
                paymentGateWayConnectionData = paymentRepository.GetPaymentGatewayConnectionById(paymentGatewayConnectionId);

                // The match is found by scanning the profile set for the first Id equal to the
                // argument's Id.
                paymentProfileData = paymentRepository.GetTenantPaymentProfiles().FirstOrDefault(p => p.Id == tenantPaymentProfile.Id);
            }

            // update payment profile on the provider
            return implementorService.UpdatePaymentProfile(paymentGateWayConnectionData, customerProfileData, paymentProfileData, paramValues);
        }
    }
}
