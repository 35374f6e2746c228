/*
 * Maps one credit log entry: the user, currency, amount, who added it, comments and when it was
 * created.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("UserCreditsLog")]
    public class UserCreditsLogData : IUserCreditsLogData
    {
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [MaxLength(200)]
        public string UserId { get; set; }
        [MaxLength(20)]
        public string ISOCurrencySymbol { get; set; }
        public decimal Amount { get; set; }

        [MaxLength(200)]
        public string AddedBy { get; set; }
        [MaxLength(1000)]
        public string Comments { get; set; }

        public DateTime CreatedTime { get; set; }

        public UserCreditsLogData()
        {
            // New entries are stamped with the current UTC time.
            this.CreatedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Skips the empty constructor, so CreatedTime is not stamped here. It keeps whatever
        /// DataMapper assigns, or DateTime's default.
        /// </summary>
        public UserCreditsLogData(IUserCreditsLogData data)
        {
            DataMapper.Map<IUserCreditsLogData, UserCreditsLogData>(data, this);
        }
    }
}
