/*
 * Defines the internal contract for a handler of one settings group. It is initialized with a
 * repository factory and an output cache. It reads details, the entity and UI definitions by group
 * name, and asynchronously persists a group from its JSON text.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using System.Threading.Tasks;
using WebApi.OutputCache.Core.Cache;

namespace SelbeLix.Billing.WAP.Services.Settings
{
    internal interface ISettingsGroupHandler
    {
        string GroupName { get; }
        void Init(ISelbeLixBillingRepositoryFactory repoFactory,
                  IApiOutputCache cacheProvider);
        SettingsGroupOut GetSettingDetails(string groupName);
        object GetEntity(string groupName);
        SettingsGroupUIDef GetUIDetails(string groupName);
        Task<bool> Persist(string groupName, string entityJson);
    }
}
