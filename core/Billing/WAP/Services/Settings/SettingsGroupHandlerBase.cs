/*
 * Common behaviour for a settings group bound to a model type T. Init must run first to supply the
 * repository factory and cache. After that, GetEntity reads T from the app-settings store,
 * GetUIDetails builds a form from T's properties, and Persist deserializes JSON into T, runs the
 * overridable Validate and saves it.
 */
using SelbeLix.Billing.AppSettings;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.CommonServices.API;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using Newtonsoft.Json;
using System.Threading.Tasks;
using WebApi.OutputCache.Core.Cache;

namespace SelbeLix.Billing.WAP.Services.Settings
{
    abstract partial class SettingsGroupHandlerBase<T> : ISettingsGroupHandler where T : class,new()
    {
        protected ISelbeLixBillingRepositoryFactory RepoFactory { get; set; }
        protected IApiOutputCache CacheProvider { get; set; }

        /// <summary>
        /// SettingsGroupService uses this name as the dictionary key, so two handlers for the same
        /// T would collide there.
        /// </summary>
        public virtual string GroupName { get { return typeof(T).Name; } }

        /// <summary>
        /// SettingsGroupService calls this on every lookup, overwriting the dependencies on the one
        /// shared handler instance.
        /// </summary>
        public void Init(ISelbeLixBillingRepositoryFactory repoFactory, IApiOutputCache cacheProvider)
        {
            this.RepoFactory = repoFactory;
            this.CacheProvider = cacheProvider;
        }

        public virtual object GetEntity(string groupName)
        {
            object output;
            // A repository is opened for this read only and disposed before the result is
            // returned.
            using (var repo = RepoFactory.Create())
            {
                output = RPSettingsService.GetAppSettings<T>(repo, true);
            }
            return (T)output;
        }

        public abstract SettingsGroupOut GetSettingDetails(string groupName);
        

        public virtual SettingsGroupUIDef GetUIDetails(string groupName)
        {
            return new SettingsDynamicUIDefinitionCreator().GetUIDefn(groupName, typeof(T));
        }

        public async virtual Task<bool> Persist(string groupName, string entityJson)
        {
            // Validate sees the freshly deserialized T. A false result aborts with SelbeLixOpError
            // before anything is written.
            var settingsIn = JsonConvert.DeserializeObject<T>(entityJson);
            if (!await Validate(settingsIn))
                throw new SelbeLixOpError("Input details are not valid");

            RPSettingsService.InternalSaveUsageAndBillingSettings<T>(RepoFactory, settingsIn);
            return true;
        }

        /// <summary>
        /// The default accepts every input; subclasses override this to reject input, or to throw
        /// with their own message.
        /// </summary>
        protected virtual async Task<bool> Validate(T settingsIn)
        {
            return true;
        }
    }
}
