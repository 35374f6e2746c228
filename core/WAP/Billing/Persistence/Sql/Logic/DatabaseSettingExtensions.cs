/*
 * Builds a lowercase server:database:user key from a database setting, ignoring case differences.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    public static class DatabaseSettingExtensions
    {
        public static string GetDbKey(this DatabaseSetting dbSetting)
        {
            // A null setting yields "::".
            return dbSetting?.ServerName.ToLowerInvariant() + ":" + dbSetting?.DatabaseName.ToLowerInvariant() + ":" + dbSetting?.UserName.ToLowerInvariant();
        }
    }
}
