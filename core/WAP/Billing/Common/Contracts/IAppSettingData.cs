/*
 * Describes one setting value keyed by group and key, with a version, an encrypted flag, and who
 * updated it last and when.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IAppSettingData
    {
        int Id { get; set; }
        string Group { get; set; }
        string Key { get; set; }
        string Version { get; set; }
        bool IsEncrypted { get; set; }
        DateTime LastUpdatedTime { get; set; }
        string UpdatedByUser { get; set; }
        string Value { get; set; }
    }
}
