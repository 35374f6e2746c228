/*
 * Describes a stored payment method by id, masked account number and disabled flag, plus created
 * and last-updated audit fields.
 */
using System;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface IPaymentMethod
    {
        long Id { get; set; }

        string AccountNumberMask { get; set; }

        bool IsDisabled { get; set; }

        string CreatedBy { get; set; }

        DateTime? Created { get; set; }

        string LastUpdatedBy { get; set; }

        DateTime? LastUpdated { get; set; }
    }
}
