using System;

namespace SelbeLix.Payment.Contracts.Attributes
{
    /// <summary>
    /// Use this attribute to specify that a given class is a payment gateway processor so that it can be used to execute payment transactions
    /// Methods which are not implemented should throw a NotSupportedException.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PaymentGatewayAttribute : Attribute
    {
        /// <summary>
        /// Marker only with no data. Its presence on a class is what identifies a gateway
        /// processor.
        /// </summary>
        public PaymentGatewayAttribute()
        {
        }
    }
}
