/*
 * Routes settings-group requests to handlers found by reflection. On first construction it scans
 * loaded assemblies once under a lock, keys one handler instance per group name, and builds the
 * ordered group list shown to the user. Each public method looks up a handler through GetHandler,
 * which rebinds that shared instance to this service's repository factory and cache before use.
 */
using SelbeLix.Billing.AppSettings;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.Billing.WAP.Services.Settings.Handlers;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebApi.OutputCache.Core.Cache;

namespace SelbeLix.Billing.WAP.Services.Settings
{
    class SettingsGroupService
    {
        private ISelbeLixBillingRepositoryFactory repoFactory;
        private IApiOutputCache cacheProvider;

        /// <summary>
        /// These are static, so every SettingsGroupService in the process shares the same handler
        /// instances and group order.
        /// </summary>
        private static Dictionary<string, ISettingsGroupHandler> HandlersDict { get; set; }
        private static List<ISettingsGroupModel> GroupModels { get; set; }
        private static bool _isInited = false;
        private static readonly object _lock = new object();

        public SettingsGroupService(ISelbeLixBillingRepositoryFactory repoFactory, IApiOutputCache cacheProvider)
        {
            this.repoFactory = repoFactory;
            this.cacheProvider = cacheProvider;
            StaticInit();
        }

        private static void StaticInit()
        {
            // Double-checked: the unlocked test skips locking after setup, and the second test
            // stops a thread that waited on the lock from rebuilding everything.
            if (_isInited)
                return;

            lock (_lock)
            {
                if (_isInited)
                    return;

                var interfaceType = typeof(ISettingsGroupHandler);

                var types = new List<Type>();

                try
                {
                    types = AppDomain.CurrentDomain.GetAssemblies()
                    // An assembly whose types fail to load (DacFx under Mono: its ETW provider type) is skipped, as AppSettingsMigrator does, so the rest are still scanned.
                    .SelectMany(s => { try { return s.GetTypes().Where(p => interfaceType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract).ToList(); } catch (Exception e) when (e is TypeLoadException || e is System.Reflection.ReflectionTypeLoadException) { return new List<Type>(); } })
                    .ToList();
                }
                catch (System.Reflection.ReflectionTypeLoadException ex)
                {
                    // When the whole scan throws, the partially loaded types are still examined
                    // one by one, and any entry that raises BadImageFormatException is skipped.
                    foreach (Type type in ex.Types)
                    {
                        try {
                            if (interfaceType.IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                            {
                                types.Add(type);
                            }
                        } catch (BadImageFormatException) { }
                        
                    }
                }

                HandlersDict = new Dictionary<string, ISettingsGroupHandler>();

                foreach (var t in types)
                {
                    // Each handler needs a public parameterless constructor. Dictionary.Add throws
                    // if two handlers report the same GroupName.
                    var v = (ISettingsGroupHandler)Activator.CreateInstance(t);
                    HandlersDict.Add(v.GroupName, v);
                }

                // This order is the order GetGroups returns. Handlers found by the scan but not
                // listed here, such as the user profile group, are reachable by name only.
                GroupModels = new List<ISettingsGroupModel>() {
                    new DBSettings(),
                    new UsageProcessorSettings(),
                    new WapServerInfo(),
                    new SpfConnectionSettings(),
                    new WapAdminApiEndpointSettings(),
                    new ApiSecuritySettings(),
                    new ProductFeaturesSettings(),
                    new InvoicePdfSettings(),
                    new EmailNotificationsSettings(),
                    new WhmcsSettings(),
                    new PricingCatalogSettings(),
                    new FtpPushInvoiceSettings(),
                    new DomainUserSettings(),
                    new MiscSettings()
                   
                };
                var pf = BillingLicenseManager.GetProductFeatures();
                // Returning here leaves _isInited false, so the next constructor call runs the
                // whole scan again.
                if (pf == null)
                    return;

                if(pf.EnabledFeatures.Exists(f=>f.Name == "CSPIntegration"))
                {
                    // The CSP group is inserted at the pricing catalog's index, which shifts the
                    // pricing catalog down by one. With the list above, PricingCatalogSettings
                    // sits at index 10, so CspAdminSettings takes index 10 and the pricing catalog
                    // moves to 11. This step relies on a model whose SettingsGroupName matches
                    // nameof(PricingCatalogSettings).
                    var ig = GroupModels.Find(f=>f.SettingsGroupName==nameof(PricingCatalogSettings));
                    var index = GroupModels.IndexOf(ig);
                    GroupModels.Insert(index,new CspAdminSettings());
                }
                _isInited = true;
            }
        }

        public List<string> GetGroups()
        {
            // Returns only the names from GroupModels, in list order.
            return GroupModels.Select(x => x.SettingsGroupName).ToList(); ;
        }

        public string GetEntityJson(string groupName)
        {
            var handler = GetHandler(groupName);
            // Serializes whatever the handler returns with default Newtonsoft settings.
            return Newtonsoft.Json.JsonConvert.SerializeObject(handler.GetEntity(groupName));
        }

        public SettingsGroupOut GetGroupDetails(string groupName)
        {
            var handler = GetHandler(groupName);
            return handler.GetSettingDetails(groupName);
        }

        public SettingsGroupUIDef GetUIDefinition(string groupName)
        {
            var handler = GetHandler(groupName);
            return handler.GetUIDetails(groupName);
        }

        public async Task<bool> Save(SettingsGroupIn settingsIn)
        {
            var handler = GetHandler(settingsIn.GroupName);

            if (handler == null)
                throw new SelbeLixOpError("Unknown Settings Group: " + settingsIn.GroupName);

            return await handler.Persist(settingsIn.GroupName, settingsIn.EntityJson);
        }

        internal ISettingsGroupHandler GetHandler(string groupName)
        {
            // An unknown name throws here, before any handler method runs.
            if (!HandlersDict.ContainsKey(groupName))
                throw new SelbeLixOpError("Unknown Settings Group: " + groupName);

            var v = HandlersDict[groupName];

            // Binds the shared handler to this service's dependencies, so the handler must be used
            // with the instance that was just returned.
            v.Init(repoFactory, cacheProvider);

            return v;
        }
    }
}
