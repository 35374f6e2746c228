/*
 * Describes a named quota keyed by an Int32 QuotaId, with its settings held as JSON text.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IQuotaData
    {
        Int32 QuotaId { get; set; }
        String Name { get; set; }
        String SettingsJson { get; set; }
    }
}
