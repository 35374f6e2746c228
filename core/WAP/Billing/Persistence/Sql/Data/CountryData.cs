/*
 * Entity Framework row for a country in the Countries table, holding a required code of at most
 * two characters, which a unique index keeps distinct, and a required name of up to 150
 * characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("Countries")]
    public class CountryData : ICountryData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [MaxLength(2)]
        [Index("IX_Code", IsUnique = true)]
        public string Code { get; set; }

        [Required]
        [MaxLength(150)]
        public string Name { get; set; }
        public CountryData()
        {
        }
        public CountryData(ICountryData data)
        {
            // Populates the row from another ICountryData through DataMapper.Map.
            DataMapper.Map<ICountryData, CountryData>(data, this);
        }
    }
}
