/*
 * Base for settings group models; the group name defaults to the concrete runtime class name.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings
{
    public abstract class BaseSettingsGroupModel : ISettingsGroupModel
    {
        public virtual string SettingsGroupName
        {
            get
            {
                return this.GetType().Name;
            }
        }
    }
}
