/*
 * Entity for the DailyTenantCostReport table, holding a cost summary for a time window and scope,
 * with currency, cost, credit and tax amounts. A report is built either empty, with its window
 * seeded to SqlDateTime.MinValue, or from a DailyTenantCostReportIn whose fields are copied one by
 * one. The scope type is kept as an enum in memory and stored as text through ScopeTypeString.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data.Usage
{
    using SelbeLix.WAP.Billing.Common.Contracts;
    using Quota;
    using Common.DataContracts.DailyTenantCostReport;

    [Table("DailyTenantCostReport")]
    public class DailyTenantCostReportData : IDailyTenantCostReport
    {
        public DailyTenantCostReportData()
        {
            this.StartTime = SqlDateTime.MinValue.Value;
            this.EndTime = SqlDateTime.MinValue.Value;
            this.CreatedTime = DateTime.UtcNow;
            this.UpdatedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor: every field is set explicitly, and
        /// CreatedTime and UpdatedTime are stamped with the current UTC time rather than taken from
        /// the input. A null dataIn throws NullReferenceException.
        /// </summary>
        public DailyTenantCostReportData(DailyTenantCostReportIn dataIn)
        {
            this.StartTime = dataIn.StartTime;
            this.EndTime = dataIn.EndTime;
            this.ScopeTypeEnum = dataIn.ScopeTypeEnum;
            this.ScopeId = dataIn.ScopeId;
            this.ISOCurrencyCode = dataIn.ISOCurrencyCode;
            this.CurrencySymbol = dataIn.CurrencySymbol;
            this.ActualTotalCost = dataIn.ActualTotalCost;
            this.TotalCredits = dataIn.TotalCredits;
            this.TaxAmount = dataIn.TaxAmount;
            this.UserCredits = dataIn.UserCredits;
            this.BillableCost = dataIn.BillableCost;
            this.CreatedTime = DateTime.UtcNow;
            this.UpdatedTime = DateTime.UtcNow;
        }


        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int32 Id { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// Not mapped itself; ScopeTypeString below carries its value to and from the ScopeType
        /// column.
        /// </summary>
        [NotMapped]
        public ScopeTypeEnum ScopeTypeEnum { get; set; }
        [Column("ScopeType")]
        [MaxLength(128)]
        public string ScopeTypeString
        {
            get { return this.ScopeTypeEnum.ToString(); }
            set
            {
                // Null, and any text Enum.TryParse rejects, leave ScopeTypeEnum unchanged instead
                // of resetting it, so a row holding an unknown name loads with the enum's default
                // value.
                if (value == null)
                {
                    return;
                }
                ScopeTypeEnum scopeType;
                bool isValid = Enum.TryParse(value, out scopeType);
                if (isValid)
                {
                    this.ScopeTypeEnum = scopeType;
                }
            }
        }

        [MaxLength(128)]
        public string ScopeId { get; set; }

        public string ISOCurrencyCode { get; set; }

        public string CurrencySymbol { get; set; }

        public Decimal ActualTotalCost { get; set; }

        public Decimal TotalCredits { get; set; }

        public Decimal TaxAmount { get; set; }

        public Decimal UserCredits { get; set; }

        public Decimal BillableCost { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime UpdatedTime { get; set; }
    }

}
