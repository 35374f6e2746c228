/*
 * Holds one tenant payment record: its amount, payment profile id, gateway type name and assembly
 * path, and its creation audit fields. The data constructor copies these values from an
 * ITenantPaymentData and then applies that data's custom properties.
 */
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Infra.Operations.Common.Helpers;
using System;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    public class CyberSourceTenantPayment : ITenantPayment
    {
        #region Members
        #region ITenantPayment Members

        public long Id
        { get; set; }

        public long TenantPaymentProfileId
        { get; set; }

        public decimal Amount
        { get; set; }

        public string PaymentGatewayImplTypeName
        {get;set;}

        public string PaymentGatewayAssemblyPath
        { get; set; }

        public DateTime? Created
        { get; set; }

        public string CreatedBy
        { get; set; }

        public string CreatedSource
        { get; set; }
        #endregion
       
        #endregion

        #region Constructors    

        public CyberSourceTenantPayment()
        {
            // Stamps the UTC creation time. The data constructor chains here first, so its mapping
            // runs after this timestamp is set.
            Created = DateTime.UtcNow;
        }

        public CyberSourceTenantPayment(ITenantPaymentData data)
            : this()
        {
            DataMapper.Map(data, this);
            // Runs after Map, so the custom properties are applied last.
            DataMapper.FillProperties(this, data.GetCustomProperties());
        }
        #endregion
    }
}
