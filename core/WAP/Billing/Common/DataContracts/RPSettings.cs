/*
 * Setting key to value dictionary built from RPSetting items. Both Add(RPSetting) and AddRange
 * write through the indexer, so a repeated key overwrites the earlier value instead of throwing.
 * The inherited Add(string, string) still throws on duplicates.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class RPSettings : Dictionary<string, string>
    {
        public RPSettings()
        {

        }

        public RPSettings(IEnumerable<RPSetting> rpSettings)
            : this()
        {
            AddRange(rpSettings);
        }

        public void Add(RPSetting rpSetting)
        {
            this[rpSetting.Key] = rpSetting.Value;
        }

        public void AddRange(IEnumerable<RPSetting> rpSettings)
        {
            foreach (var setting in rpSettings)
            {
                this[setting.Key] = setting.Value;
            }
        }
    }
}
