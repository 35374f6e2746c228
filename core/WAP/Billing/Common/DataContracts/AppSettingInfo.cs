/*
 * Holds one application setting record and can be built empty or from any IAppSettingData.
 */
using System;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class AppSettingInfo : IAppSettingData
    {
        public int Id { get; set; }

        public string Key { get; set; }

        public string Version { get; set; }

        public bool IsEncrypted { get; set; }

        public string Value { get; set; }

        public string Group { get; set; }

        public string UpdatedByUser { get; set; }

        public DateTime LastUpdatedTime { get; set; }

        /// <summary>
        /// Starts LastUpdatedTime at SqlDateTime.MinValue, the smallest value a SQL datetime column
        /// accepts, instead of DateTime.MinValue, which lies below that range.
        /// </summary>
        public AppSettingInfo()
        {
            LastUpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// Runs the default constructor first, so a LastUpdatedTime that DataMapper.Map leaves
        /// unset keeps the SQL minimum.
        /// </summary>
        public AppSettingInfo(IAppSettingData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
