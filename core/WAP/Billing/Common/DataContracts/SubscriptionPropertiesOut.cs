using SelbeLix.WAP.Billing.Common.Contracts;
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// One subscription property record. PropertiesTypeString mirrors the enum PropertiesType as
    /// text, both reading and writing.
    /// </summary>
    public class SubscriptionPropertiesOut
    {
        public int? Id { get; set; }

        public string SubscriptionId { get; set; }

        public SubscriptionPropertiesTypeEnum PropertiesType { get; set; }

        public string PropertiesTypeString
        {
            get
            {
                return this.PropertiesType.ToString();
            }
            // Null or empty input, and text that Enum.TryParse rejects, leave PropertiesType
            // unchanged. Matching is case-sensitive, and numeric text such as "2" also parses.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                SubscriptionPropertiesTypeEnum propsTypeEnum;
                if (Enum.TryParse(value, out propsTypeEnum))
                {
                    this.PropertiesType = propsTypeEnum;
                }
            }
        }
        
        public string Description { get; set; }

        public string Value { get; set; }

        public DateTime? ExpiryDate { get; set; }
    }
}
