using System;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// One application setting as the API carries it; IsEncrypted marks whether Value holds
    /// encrypted text.
    /// </summary>
    public class AppSettingInfo : IAppSettingData
    {
        public int Id { get; set; }

        public string Group { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public bool IsEncrypted { get; set; }

        public string UpdatedByUser { get; set; }

        public DateTime LastUpdatedTime { get; set; }

        public AppSettingInfo()
        {
            // The smallest value SQL Server's datetime column accepts.
            LastUpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public AppSettingInfo(IAppSettingData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
