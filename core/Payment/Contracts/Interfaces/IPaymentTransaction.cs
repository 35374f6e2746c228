/*
 * Defines a logged gateway exchange and its direction. Each record links to a gateway connection
 * and a tenant payment profile. It carries the amount, a reference number and a unique id, the
 * gateway's response fields, the raw payload, and processing and audit fields.
 */
using System;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    /// <summary>
    /// Only two underlying values exist and every other name is an alias, so OutboundRequest ==
    /// Request is true. ToString on an aliased value may print a different name that shares its
    /// number.
    /// </summary>
    public enum PaymentCommunicationType
    {
        Request = 1,
        Response = 2,
        Outgoing = Request,
        RequestToGateway = Request,
        OutboundRequest = Request,
        Incoming = Response,
        ReponseSuccess = Response,
        ResponseFromGateway = Response,
        InboundResponse = Response
    }

    public interface IPaymentTransaction
    {
        long Id { get; set; }

        long PaymentGatewayConnectionId { get; set; }

        /// <summary>
        /// An unset property holds 0, which matches no named member.
        /// </summary>
        PaymentCommunicationType CommunicationType { get; set; }

        long TenantPaymentProfileId { get; set; }

        string TransactionType { get; set; }

        string GatewayTransactionType { get; set; }

        string ReferenceNumber { get; set; }

        Guid TransactionUniqueId { get; set; }

        decimal Amount { get; set; }

        string ResponseCode { get; set; }

        string ResponseDecision { get; set; }

        string ResponseMessage { get; set; }

        string Payload { get; set; }

        bool IsProcessedSuccessfully { get; set; }

        string ProcessedMessage { get; set; }

        DateTime? Created { get; set; }

        string CreatedBy { get; set; }

        DateTime? LastUpdated { get; set; }

        string LastUpdatedBy { get; set; }

        string CreatedBySource { get; set; }
    }
}
