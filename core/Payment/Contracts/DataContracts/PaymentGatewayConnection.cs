/*
 * Carries one gateway connection's stored fields, including audit names and nullable timestamps,
 * and fills them from string key/value pairs through DataMapper.FillProperties.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    /// <summary>
    /// Stored gateway connection. The implementation type name and assembly path identify the
    /// gateway code it uses.
    /// </summary>
    public class PaymentGatewayConnection : IPaymentGatewayConnection
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string PaymentGatewayImplTypeName { get; set; }

        public string PaymentGatewayAssemblyPath { get; set; }

        public bool IsDisabled { get; set; }

        public string CreatedBy { get; set; }

        /// <summary>
        /// Null until a creation time is set, as LastUpdated is for updates.
        /// </summary>
        public DateTime? Created { get; set; }

        public string LastUpdatedBy { get; set; }

        public DateTime? LastUpdated { get; set; }

        public void Map(Dictionary<string, string> paramValues)
        {
            // PaymentGatewayConnectionDefinition.Map makes the same DataMapper call, so both
            // connection models fill from form values alike.
            DataMapper.FillProperties(this, paramValues);
        }
    }
}
