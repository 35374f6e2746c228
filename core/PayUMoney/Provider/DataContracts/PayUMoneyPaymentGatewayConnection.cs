/*
 * Holds the settings of one payment gateway connection (merchant key and salt, success and failure
 * URLs, audit stamps) and fills them through DataMapper, either from a connection-data object plus
 * its custom properties or from a name/value dictionary.
 */
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Payment.Contracts.Interfaces;
using System;
using System.Collections.Generic;

namespace SelbeLix.PayUMoney.Provider.DataContracts
{
    public class PayUMoneyPaymentGatewayConnection : IPaymentGatewayConnection
    {
        public Int64 Id { get; set; }

        public String Name { get; set; }

        public String PaymentGatewayImplTypeName { get; set; }

        public String PaymentGatewayAssemblyPath { get; set; }

        public Boolean IsDisabled { get; set; }

        public String MerchantKey { get; set; }

        public String MerchantSalt { get; set; }

        public String SuccessUrl { get; set; }

        public String FailureUrl { get; set; }

        public String ServiceProvider { get; set; }

        public DateTime? Created { get; set; }

        public String CreatedBy { get; set; }

        public DateTime? LastUpdated { get; set; }

        public String LastUpdatedBy { get; set; }

        /// <summary>
        /// Chaining to the parameterless constructor stamps Created and LastUpdated before any
        /// mapping, so values the mapper writes afterwards take precedence.
        /// </summary>
        public PayUMoneyPaymentGatewayConnection(IPaymentGatewayConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            // Custom properties are applied after the base mapping, so where both set the same
            // property, the custom value is written last.
            DataMapper.FillProperties(this, data.GetCustomProperties());
        }//ctor()

        public PayUMoneyPaymentGatewayConnection()
        {
            Created = DateTime.UtcNow;
            LastUpdated = DateTime.UtcNow;
        }//ctor()


        /// <summary>
        /// Fills an existing instance from name/value pairs without resetting its timestamps.
        /// </summary>
        public void Map(Dictionary<String, String> paramValues)
        {
            DataMapper.FillProperties(this, paramValues);
        }//Map()
    }//type
}//ns
