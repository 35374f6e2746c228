/*
 * Mutable record of one payment transaction: links to a gateway connection and tenant payment
 * profile, communication and transaction types, reference number, amount, response code, decision
 * and message, a raw payload, processing outcome and audit fields. TransactionUniqueId reads as
 * Guid.Empty until assigned, and the Created and LastUpdated timestamps are nullable.
 */
using System;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    public class PaymentTransaction : IPaymentTransaction
    {
        public long Id { get; set; }

        public long PaymentGatewayConnectionId { get; set; }

        public PaymentCommunicationType CommunicationType { get; set; }

        public long TenantPaymentProfileId { get; set; }

        public string TransactionType { get; set; }

        public string GatewayTransactionType { get; set; }

        public string ReferenceNumber { get; set; }

        public Guid TransactionUniqueId { get; set; }

        public decimal Amount { get; set; }

        public string ResponseCode { get; set; }

        public string ResponseDecision { get; set; }

        public string ResponseMessage { get; set; }

        public string Payload { get; set; }
        
        public bool IsProcessedSuccessfully { get; set; }

        public string ProcessedMessage { get; set; }

        public DateTime? Created { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? LastUpdated { get; set; }

        public string LastUpdatedBy { get; set; }

        public string CreatedBySource { get; set; }
    }
}
