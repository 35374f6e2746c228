/*
 * Handles the UserProfileSettings group and calls RemoveAllWebApiCache after starting the save.
 * SettingsGroupService's group list omits this group, but the handler can still be reached under
 * its type name.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Settings;
using System.Threading.Tasks;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class UserProfileSettingsGroupHandler : SettingsGroupHandlerBase<UserProfileSettings>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "User Profile",
                Description = ""
            };
        }
                
        public override Task<bool> Persist(string groupName, string entityJson)
        {
            // The base save's errors are captured in the returned task, so the cache call runs
            // even when that task later faults.
            var task = base.Persist(groupName, entityJson);
            RemoveAllWebApiCache();
            return task;
        }
    }
}
