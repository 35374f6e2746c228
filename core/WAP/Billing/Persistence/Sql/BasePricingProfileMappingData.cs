/*
 * Entity Framework entity for the BasePricingProfileMapping table that pairs a profile id with a
 * base profile id. ProfileId doubles as the foreign key behind the PricingProfile navigation, and
 * JSON serialization skips that navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    [Table("BasePricingProfileMapping")]
    public class BasePricingProfileMappingData : IBasePricingProfileMappingData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public int ProfileId { get; set; }

        public int BaseProfileId { get; set; }

        [JsonIgnore]
        [ForeignKey("ProfileId")]
        public virtual PricingProfileData PricingProfile { get; set; }

        public BasePricingProfileMappingData()
        {
        }

        /// <summary>
        /// Fills a new row from the input contract through DataMapper.Map; Id is still generated by
        /// the database on insert.
        /// </summary>
        public BasePricingProfileMappingData(BasePricingProfileMappingDataIn profileMapIn)
        {
            DataMapper.Map(profileMapIn, this);
        }
    }
}
