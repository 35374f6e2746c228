/*
 * Describes a payment gateway connection together with the form fields used to configure it. One
 * constructor derives FieldDefinitions from a gateway implementation type and records its full
 * name and assembly path. Another copies stored connection data in through DataMapper, and Map
 * fills the properties from submitted name-value pairs.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Infra.Operations.Common.Helpers;

namespace SelbeLix.Payment.Contracts.Definitions
{
    public class PaymentGatewayConnectionDefinition : IPaymentGatewayConnection
    {
        public List<FieldDefinition> FieldDefinitions { get; set; }

        public long Id { get; set; }

        public string Name { get; set; }

        public string PaymentGatewayImplTypeName { get; set; }

        public string PaymentGatewayAssemblyPath { get; set; }

        public bool IsDisabled { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? Created { get; set; }

        public string LastUpdatedBy { get; set; }

        public DateTime? LastUpdated { get; set; }

        public PaymentGatewayConnectionDefinition()
        {
        }

        public PaymentGatewayConnectionDefinition(IPaymentGatewayConnectionData data)
        {
            DataMapper.Map(data, this);
            data.GetCustomProperties();
        }

        /// <summary>
        /// No instance is passed in, so every resulting field's DefaultValue is empty.
        /// </summary>
        public PaymentGatewayConnectionDefinition(Type type, string assemblyPath)
        {
            FieldDefinitions = FieldDefinition.GetFieldDefinitionsForDisplay(type);
            PaymentGatewayImplTypeName = type.FullName;
            PaymentGatewayAssemblyPath = assemblyPath;
        }

        public void Map(Dictionary<string, string> paramValues)
        {
            DataMapper.FillProperties(this, paramValues);
        }
        
    }
}
