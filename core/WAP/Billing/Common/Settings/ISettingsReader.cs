/*
 * Reads one setting by category and name, always as a string, so callers convert other types
 * themselves.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.OutData;
using System;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public interface ISettingsReader
    {
        String Get(String settingsCategory,String name);
    }
}
