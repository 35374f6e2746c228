/*
 * Maps quotas and the links between quotas and subscriptions. A QuotaData row has a unique name
 * and owns a list of named JSON settings. SubscriptionQuotas pairs a subscription id with a quota
 * id. Quotas are built from and turned into contract objects through DataMapper.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.Quota;
using SelbeLix.WAP.VConnect.IData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Data.Quota
{    
    [Table("SubscriptionQuotas")]
    public class SubscriptionQuotas
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string SubscriptionId { get; set; }
        public int QuotaId{ get; set; }
    }

    [Table("Quotas")]
    public class QuotaData: IQuotaData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        
        [Required, MaxLength(128), Index("IX_Name", IsUnique = true)]
        public string Name { get; set; }

        [Required, MaxLength(12)]
        public string Version { get; set; }
        
        public virtual List<QuotaSettingData> QuotaSettings { get; set; }
        public DateTime CreatedDate { get; set; }

        public DateTime UpdatedDate { get; set; }
        public QuotaData()
            : base()
        {
            // Both dates start at the smallest value SQL Server's datetime type accepts.
            // DateTime.MinValue lies below that range and could not be saved.
            CreatedDate = SqlDateTime.MinValue.Value;
            UpdatedDate = SqlDateTime.MinValue.Value;
        }

        public QuotaData(IQuotaData data) 
            : this()
        {
            DataMapper.Map<IQuotaData, QuotaData>(data, this);
        }
        public QuotaOut ToQuotaOut()
        {
             QuotaOut quota = new QuotaOut();
            DataMapper.Map(this, quota);
            return quota;            
        }

        public string GetSettingValueIfExists(string name)
        {
            // Returns null when the settings list is null or no setting matches. Names are
            // compared case-sensitively, and the first match wins.
            return this.QuotaSettings?.FirstOrDefault(x => x.Name == name)?.ValueJson;
        }
    }
}
