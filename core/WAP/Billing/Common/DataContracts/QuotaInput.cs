/*
 * Defines quota shapes: QuotaSetting for DataContractSerializer, the BillingQuotaIn and
 * BillingQuotaOut pair, and the BillingQuotaSettings that BillingQuotaOut parses from JSON.
 */
using System.Runtime.Serialization;
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;
using System;
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// IExtensibleDataObject lets DataContractSerializer keep unknown elements in ExtensionData so
    /// they survive a read and a write.
    /// </summary>
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class QuotaSetting : IExtensibleDataObject
    {
        [DataMember(Order = 0, IsRequired = false)]
        public String Key { get; set; }

        [DataMember(Order = 1, IsRequired = false)]
        public String Value { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }

    public class BillingQuotaIn
    {
        public int QuotaId { get; set; }
        public String Name { get; set; }
        public BillingQuotaSettings BillingQuotaSettings { get; set; }
    }

    public class BillingQuotaOut
    {
        public BillingQuotaOut()
        {
        }

        /// <summary>
        /// quota must not be null, and Json.NET throws ArgumentNullException for a null
        /// SettingsJson.
        /// </summary>
        public BillingQuotaOut(IQuotaData quota)
        {
            QuotaId = quota.QuotaId;
            Name = quota.Name;
            BillingQuotaSettings = JsonConvert.DeserializeObject<BillingQuotaSettings>(quota.SettingsJson);
        }

        public int QuotaId { get; set; }
        public String Name { get; set; }
        public BillingQuotaSettings BillingQuotaSettings { get; set; }
    }

    /// <summary>
    /// All members are nullable, so settings missing from the JSON stay null instead of becoming 0
    /// or false.
    /// </summary>
    public class BillingQuotaSettings
    {
        public int? PricingProfileId { get; set; }
        public bool? EnableEmailNotification { get; set; }
        public bool? IsCspEnabledForTenant { get; set; }
    }
}
