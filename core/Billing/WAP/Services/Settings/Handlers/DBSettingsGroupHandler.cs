/*
 * Exposes the database settings as a read-only group. Its values are read through DBSettingsHelper
 * instead of the generic app-settings store, and any attempt to save them is refused.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using System.Threading.Tasks;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class DBSettingsGroupHandler : SettingsGroupHandlerBase<DBSettings>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "Database",
                Description = "SelbeLix Billing RP Database",
                HelpText = "<p>DB Settings cannot be changed here. Please rerun the respective installer to change them.</p>",
                IsReadonly = true,
                IsDisabled = false
            };
        }

        /// <summary>
        /// Builds a fresh DBSettings and copies the matching properties from the RPSettings that
        /// DBSettingsHelper returns. The entity then has the same shape the other groups serialize,
        /// even though its source is different.
        /// </summary>
        public override object GetEntity(string groupName)
        {
            RPSettings rpSettings = DBSettingsHelper.GetDBSettings(RepoFactory);
            DBSettings settings = new DBSettings();

            SelbeLix.WAP.Billing.Common.DataMapper.FillProperties(settings, rpSettings);
            
            return settings;
        }

        /// <summary>
        /// Always throws, so Save through SettingsGroupService fails for this group and the values
        /// cannot be changed here.
        /// </summary>
        public override Task<bool> Persist(string groupName, string entityJson)
        {
            throw new SelbeLixOpError("Please change DB settings using the Installer.");
        }

    }
}
