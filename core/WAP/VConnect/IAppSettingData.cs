using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface IAppSettingData
    {
        int Id { get; set; }
        string Key { get; set; }
        string Value { get; set; }
        string Group { get; set; }
        string UpdatedByUser { get; set; }
        DateTime LastUpdatedTime { get; set; }
        bool IsEncrypted { get; set; }
    }
}
