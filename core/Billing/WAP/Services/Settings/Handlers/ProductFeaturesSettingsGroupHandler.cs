/*
 * Handles the Product Features group like the base handler, except that saving also calls
 * RemoveAllWebApiCache once the base save has been started.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Settings;
using System.Threading.Tasks;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class ProductFeaturesSettingsGroupHandler : SettingsGroupHandlerBase<ProductFeaturesSettings>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "Product Features",
                Description = ""
            };
        }

        public override Task<bool> Persist(string groupName, string entityJson)
        {
            // base.Persist is async, so a failed save only shows up when the returned task is
            // awaited. RemoveAllWebApiCache runs as soon as the call returns, whether or not the
            // save later fails.
            var task = base.Persist(groupName, entityJson);
            RemoveAllWebApiCache();
            return task;
        }
    }
}
