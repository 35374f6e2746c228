/*
 * Maps the ResourceUtilization table, one row per tracked resource on a subscription. Each row
 * holds the resource's current, maximum, minimum and limit values as 64-bit integers, along with
 * who last updated it. The parameterless constructor sets StartTime and UpdatedTime to the SQL
 * minimum so an unsaved row stays in SQL datetime range. The copy constructor fills every value
 * from an IResourceUtilizationData through DataMapper and skips those defaults.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    /// <summary>
    /// Resource Utilization Data model class
    /// </summary>
    [Table("ResourceUtilization")]
    public class ResourceUtilizationData : IResourceUtilizationData
    {
        public ResourceUtilizationData()
            : base()
        {
            this.StartTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public ResourceUtilizationData(IResourceUtilizationData data)
        {
            DataMapper.Map<IResourceUtilizationData, ResourceUtilizationData>(data, this);
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id
        {
            get;
            set;
        }

        [MaxLength(400)]
        public string SubscriptionId
        {
            get;
            set;
        }

        public string AdminId
        {
            get;
            set;
        }

        public string Provider
        {
            get;
            set;
        }

        public string ResourceName
        {
            get;
            set;
        }

        public string ResourceUnitDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// These are plain longs. Nothing here checks that MinValue &lt;= CurrentValue &lt;=
        /// MaxValue, or that CurrentValue stays within Limit.
        /// </summary>
        public long CurrentValue
        {
            get;
            set;
        }

        public long MaxValue
        {
            get;
            set;
        }

        public long MinValue
        {
            get;
            set;
        }

        public long Limit
        {
            get;
            set;
        }
                 
        public DateTime StartTime
        {
            get;
            set;
        }
        
        public DateTime UpdatedTime
        {
            get;
            set;
        }

        [MaxLength(200)]
        public string UpdatedBy
        {
            get;
            set;
        }
    }
}
