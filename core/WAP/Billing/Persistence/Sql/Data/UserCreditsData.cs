/*
 * Maps a user's credit balance in one currency, with whether low-credit checks run for it,
 * creation and update times, and the time and alert rule id of the last notice sent.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using SelbeLix.WAP.Billing.Common.Contracts;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("UserCredits")]
    public class UserCreditsData : IUserCreditsData, IUserCreditsInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        /// <summary>
        /// UserId leads the non-unique composite index with ISOCurrencySymbol, so lookups by user
        /// alone, or by user and currency, can use it.
        /// </summary>
        [MaxLength(300)]
        [Index("IX_UserId_ISOCurrencySymbol", Order = 0)]
        public string UserId { get; set; }
        [MaxLength(20)]
        [Index("IX_UserId_ISOCurrencySymbol", Order = 1)]
        public string ISOCurrencySymbol { get; set; }
        public decimal CreditBalance { get; set; }
        public bool IsLowCreditsCheckerEnabled { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }

        public DateTime? LastNotifiedTime { get; set; }
        public long LastNotifiedAlertRuleId { get; set; }
    }
}
