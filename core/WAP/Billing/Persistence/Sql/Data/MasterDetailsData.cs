/*
 * Maps one MasterSlaveDetails row per Type, recording an Identifier and an ExpirationTime.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using Common;
    using Common.Contracts;
    using Data;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("MasterSlaveDetails")]
    public class MasterDetailsData : IMasterDetails
    {
        /// <summary>
        /// Type and Identifier are concurrency tokens. An update includes their loaded values in
        /// its condition, so it fails if another writer has changed either since this row was read.
        /// </summary>
        [Key()]
        [ConcurrencyCheck]
        public string Type { get; set; }

        [ConcurrencyCheck]
        public string Identifier { get; set; }

        public DateTime ExpirationTime { get; set; }

        public MasterDetailsData()
        {
        }

        public MasterDetailsData(IMasterDetails data)
        {
            DataMapper.Map<IMasterDetails, MasterDetailsData>(data, this);
        }
    }
}
