/*
 * Describes a configured gateway connection: an id and name, the implementation type name and
 * assembly path for its code, a disabled flag, and created and last-updated audit fields.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface IPaymentGatewayConnection
    {
        long Id { get; set; }

        string Name { get; set; }
        
        string PaymentGatewayImplTypeName { get; set; }

        string PaymentGatewayAssemblyPath { get; set; }

        bool IsDisabled { get; set; }

        string CreatedBy { get; set; }

        DateTime? Created { get; set; }

        string LastUpdatedBy { get; set; }

        DateTime? LastUpdated { get; set; }

        /// <summary>
        /// Map takes name/value pairs as strings; how they are applied is left to the implementing
        /// class.
        /// </summary>
        void Map(Dictionary<string, string> paramValues);
    }
}
