/*
 * Declares the data access contract for the payment schema, grouped by entity: gateway
 * connections, payment methods with a credit card subtype, tenant payment profiles, tenant
 * payments and transactions, plus app settings. Repositories are disposable and come from
 * IPaymentRepositoryFactory, so whoever calls Create owns the instance and its disposal.
 * SaveChanges is a separate member that returns an int.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.Persistence.Sql.Data;

namespace SelbeLix.Payment.Persistence.Sql
{
    public interface IPaymentRepository : IDisposable
    {
        // PaymentGatewayConnections
        IPaymentGatewayConnectionData GetPaymentGatewayConnectionById(long id);
        IEnumerable<IPaymentGatewayConnectionData> GetPaymentGatewayConnections();
        IPaymentGatewayConnectionData AddPaymentGatewayConnection(IPaymentGatewayConnectionData paymentGatewayConnectionData);
        IPaymentGatewayConnectionData UpdatePaymentGatewayConnection(IPaymentGatewayConnectionData paymentGatewayConnectionData);
        void DeletePaymentGatewayConnection(long id);


        // Payment methods
        IPaymentMethod GetPaymentMethodById(long id);
        IEnumerable<IPaymentMethod> GetPaymentMethods();

        IEnumerable<ICreditCardPaymentMethod> GetCreditCardPaymentMethods();

        /// <summary>
        /// Unlike the other getters, this returns the concrete entity list rather than an interface
        /// sequence, and it takes an admin id string.
        /// </summary>
        List<CreditCardPaymentMethodData> GetCreditCardPaymentMethodsOfUser(string adminId);

        ICreditCardPaymentMethod AddCreditCardPaymentMethod(ICreditCardPaymentMethod paymentMethod);
        ICreditCardPaymentMethod UpdateCreditCardPaymentMethod(ICreditCardPaymentMethod paymentMethod);
        void DeleteCreditCardPaymentMethod(long id);
        
        void DeletePaymentMethod(long id);

        // TenantPaymentProfiles
        ITenantPaymentProfileData GetTenantPaymentProfileById(long id);
        ITenantPaymentProfileData GetTenantPaymentProfileByBasicProfileId(long basicProfileId);
        /// <summary>
        /// Profiles and transactions are exposed as IQueryable, so callers can compose further LINQ
        /// operators before the query executes.
        /// </summary>
        IQueryable<ITenantPaymentProfileData> GetTenantPaymentProfiles();
        ITenantPaymentProfileData AddTenantPaymentProfile(ITenantPaymentProfileData tenantPaymentProfile);
        ITenantPaymentProfileData UpdateTenantPaymentProfile(ITenantPaymentProfileData tenantPaymentProfile);
        void DeleteTenantPaymentProfile(long id);

        // TenantPayments
        ITenantPaymentData GetTenantPaymentById(long id);
        IEnumerable<ITenantPaymentData> GetTenantPayments();
        ITenantPaymentData AddTenantPayment(ITenantPaymentData tenantPaymentProfile);
        ITenantPaymentData UpdateTenantPayment(ITenantPaymentData tenantPaymentProfile);
        /// <summary>
        /// Takes a payment profile id rather than a payment id, unlike the other delete methods.
        /// </summary>
        void DeleteTenantPayments(long paymentProfileId);

        // PaymentTransactions
        IPaymentTransaction GetPaymentTransactionById(long id);
        IQueryable<IPaymentTransaction> GetPaymentTransactions();
        IPaymentTransaction AddPaymentTransaction(IPaymentTransaction paymentTransaction);
        /// <summary>
        /// Returns nothing, whereas the other update methods return the updated record.
        /// </summary>
        void UpdateTransaction(IPaymentTransaction paymentTransaction);

        int SaveChanges();

        IEnumerable<SelbeLix.WAP.Billing.Common.Contracts.IAppSettingData> GetAppSettings();
    }
    
    /// <summary>
    /// Create returns an IPaymentRepository, which the caller should dispose.
    /// </summary>
    public interface IPaymentRepositoryFactory
    {
        IPaymentRepository Create();
    }
}
