using System.Runtime.Serialization;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// Azure specific error contract.
    /// </summary>
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure", Name = "Error")]
    public sealed class SelbeLixBillingErrorResource
    {
        /// <summary>
        ///     Error code that identifies the error.
        ///     This string value is independent of the contractual locales and should
        ///     be used by programs to provide language independent navigation to
        ///     the error customer. Or to allow programs to take action depending on
        ///     the error.
        /// </summary>
        [DataMember]
        public string Code { get; set; }

        /// <summary>
        ///     Localized, human-readable message that describes the error.
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Mostly used for Validation Errors
        /// </summary>
        [DataMember]
        public string State { get; set; }

        /// <summary>
        /// Error/Warning/Info
        /// </summary>
        [DataMember]
        public string Severity { get; set; }
    }
}
