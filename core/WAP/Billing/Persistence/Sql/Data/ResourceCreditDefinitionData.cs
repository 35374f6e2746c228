using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("ResourceCreditDefinitions")]
    public class ResourceCreditDefinitionData : IResourceCreditDefinition
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [MaxLength(128)]
        [Index("IX_SubscriptionId", IsUnique = false)]
        [Index("IX_SubscriptionId_MeteredResourcePricingName", 1, IsUnique = false)]
        public string SubscriptionId { get; set; }

        public string ProviderName { get; set; }

        public string ServiceType { get; set; }

        [MaxLength(128)]
        [Index("IX_SubscriptionId_MeteredResourcePricingName", 2, IsUnique = false)]
        public string MeteredResourcePricingName { get; set; }

        public ResourceCreditType CreditType { get; set; }

        /// <summary>
        /// Null or unrecognised text leaves CreditType unchanged instead of throwing.
        /// </summary>
        public string CreditTypeString
        {
            get
            {
                return CreditType.ToString();
            }
            set
            {
                ResourceCreditType creditType;
                if (value != null)
                {
                    if (Enum.TryParse(value, out creditType))
                    {
                        this.CreditType = creditType;
                    }
                }
            }
        }

        [Index("IX_CreditFrequency", IsUnique = false)]
        public ResourceCreditFrequency CreditFrequency { get; set; }

        /// <summary>
        /// Same rule as CreditTypeString: a bad value keeps the current frequency.
        /// </summary>
        public string CreditFrequencyString
        {
            get
            {
                return CreditFrequency.ToString();
            }
            set
            {
                ResourceCreditFrequency creditFrequency;
                if (value != null)
                {
                    if (Enum.TryParse(value, out creditFrequency))
                    {
                        this.CreditFrequency = creditFrequency;
                    }
                }
            }
        }

        /// <summary>
        /// Stored column holding FilterProperties as JSON, limited to 4000 characters. Null in
        /// either direction maps to null; malformed JSON throws on assignment.
        /// </summary>
        [MaxLength(4000)]
        public string FilterPropertiesJson
        {
            get
            {
                return FilterProperties != null ? JsonConvert.SerializeObject(FilterProperties) : null;
            }
            set
            {
                if (value != null)
                    FilterProperties = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(value);
                else
                    FilterProperties = null;
            }
        }

        /// <summary>
        /// Not stored directly; persisted only through FilterPropertiesJson.
        /// </summary>
        [NotMapped]
        public System.Collections.Generic.IDictionary<string, string> FilterProperties { get; set; }

        /// <summary>
        /// Amount, represented as a decimal, of credit to be applied to a resource rate. At resource usage
        /// calculation, this amount will be applied to calculate the total cost of a given metered resource.
        /// For example, if the resource's rate is $100 and this property value is $110, 
        /// then at resource calculation the metered resource will be issued a $110 credit.
        /// </summary>
        public decimal Credit { get; set; }
               
        /// <summary>
        /// StartDate property  defines the date from which this Resourec Credit Definition is valid for application
        /// of this credit. Resource Credit allows a Metered Resource from any provider or service type. Since SubscriptionId is a 
        /// mandatory field, any number of credits can be defined (not provider or service type). The StartDate is used along with 
        /// the EndDate to restrict the Resource Credits application per selection on Month.
        /// NULL means the Resource Credits are ever starting. 
        /// </summary>
        [Index("IX_StartTime", IsUnique = false)]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// EndDate property defines the end date on which this Resourec Credit Defintion is valid for application 
        /// for resource credit. Resource Credit allows a Metered Resource from any provider or service type. Since SubscriptionId is a 
        /// mandatory field, any number of Resource Credits can be defined (not provider or service type). The EndDate is used along with 
        /// the StartDate to restrict the Resource Credits application per selection on Month.
        /// NULL means the Resource Credits are valid till end.
        /// </summary>
        [Index("IX_EndDate", IsUnique = false)]
        public DateTime? EndDate { get; set; }

        [MaxLength(200)]
        public string CreatedBy { get; set; }

        public DateTime CreatedTime { get; set; }

        [MaxLength(200)]
        public string UpdatedBy { get; set; }

        public DateTime UpdatedTime { get; set; }

        /// <summary>
        /// New definitions are stamped with the current UTC time. UpdatedTime starts at the SQL
        /// Server minimum date because DateTime.MinValue lies outside the datetime column range.
        /// </summary>
        public ResourceCreditDefinitionData()
        {
            this.CreatedTime = DateTime.UtcNow;            
            this.UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;            
        }

        /// <summary>
        /// This path skips the defaults above, so the timestamps come only from the mapped source.
        /// </summary>
        public ResourceCreditDefinitionData(IResourceCreditDefinition resourceCredit)
        {
            DataMapper.Map<IResourceCreditDefinition, ResourceCreditDefinitionData>(resourceCredit, this);
        }
    }
}
