/*
 * Storage contract for payments that extends IRepository with create, read, update and delete
 * methods for four record kinds. The kinds are gateway connections, payment methods, tenant
 * payment profiles and tenant payments. Each kind is addressed by a 64-bit id. Add and update
 * return a record of the same type, and delete returns nothing.
 */
using SelbeLix.Payment.Contracts.Interfaces;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Contracts.Repository
{
    public interface IPaymentRepository : IRepository
    {
        IPaymentGatewayConnectionData GetPaymentGatewayConnectionById(Int64 id);
        IEnumerable<IPaymentGatewayConnectionData> GetPaymentGatewayConnections();
        IPaymentGatewayConnectionData AddPaymentGatewayConnection(IPaymentGatewayConnectionData paymentGatewayConnectionData);
        IPaymentGatewayConnectionData UpdatePaymentGatewayConnection(IPaymentGatewayConnectionData paymentGatewayConnectionData);
        void DeletePaymentGatewayConnection(Int64 id);

        IPaymentMethod GetPaymentMethodById(Int64 id);
        IEnumerable<IPaymentMethod> GetPaymentMethods();
        /// <summary>
        /// Credit-card methods are the only payment-method subtype with their own listing and add
        /// method; updating and deleting them goes through the general IPaymentMethod members.
        /// </summary>
        IEnumerable<ICreditCardPaymentMethod> GetCreditCardPaymentMethods();
        ICreditCardPaymentMethod AddCreditCardPaymentMethod(ICreditCardPaymentMethod paymentMethod);
        IPaymentMethod UpdatePaymentMethod(IPaymentMethod paymentMethod);
        void DeletePaymentMethod(Int64 id);

        ITenantPaymentProfileData GetTenantPaymentProfileById(Int64 id);
        IEnumerable<ITenantPaymentProfileData> GetTenantPaymentProfiles();
        ITenantPaymentProfileData AddTenantPaymentProfile(ITenantPaymentProfileData tenantPaymentProfile);
        ITenantPaymentProfileData UpdateTenantPaymentProfile(ITenantPaymentProfileData tenantPaymentProfile);
        void DeleteTenantPaymentProfile(Int64 id);

        ITenantPaymentData GetTenantPaymentById(Int64 id);
        IEnumerable<ITenantPaymentData> GetTenantPayments();
        ITenantPaymentData AddTenantPayment(ITenantPaymentData tenantPaymentProfile);
        ITenantPaymentData UpdateTenantPayment(ITenantPaymentData tenantPaymentProfile);
        void DeleteTenantPayment(Int64 id);

    }
}
