/*
 * Produces wizard UI definitions for settings pages. An id naming a known settings group returns
 * that group's wizard. The id QuickSetupWizard combines the steps of four fixed groups into one
 * wizard, and any other id raises SelbeLixOpError. Each step is stamped with its group name and
 * current entity JSON so the UI can show and save it.
 */
using SelbeLix.Billing.AppSettings;
using WebApi.OutputCache.Core.Cache;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Common;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Billing.WAP.Services.Settings;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Services
{
    internal class DynamicUISettingsService
    {
        private readonly ISelbeLixBillingRepositoryFactory repoFactory;
        private readonly IApiOutputCache cacheProvider;

        public DynamicUISettingsService(ISelbeLixBillingRepositoryFactory repoFactory, IApiOutputCache cacheProvider)
        {
            this.repoFactory = repoFactory;
            this.cacheProvider = cacheProvider;
        }
        public SettingsUpdateOut GetDynamicUISettings(string settingsId)
        {
            var settingsGrpSvc = new SettingsGroupService(repoFactory, cacheProvider);
            // Group names are checked first, so QuickSetupWizard applies only if no group carries
            // that name.
            if (settingsGrpSvc.GetGroups().Contains(settingsId))
            {
                var name = settingsId;
                var settingsGrpDef = GetSettingsGroupUIDef(settingsGrpSvc, name);
                var groupSettingsUpdateOut = new SettingsUpdateOut()
                {
                    SettingsId = settingsId
                };
                SettingsUpdateOutExtensions.SetWizard(groupSettingsUpdateOut, settingsGrpDef.Wizard);
                return groupSettingsUpdateOut;
            }
            else if (settingsId == "QuickSetupWizard")
            {
                var groups = new List<ISettingsGroupModel>
                {
                    new SelbeLix.Billing.AppSettings.Model.UsageProcessorSettings(),
                    new SelbeLix.Billing.AppSettings.Model.WapServerInfo(),
                    new SelbeLix.Billing.AppSettings.Model.WapAdminApiEndpointSettings(),
                    new SelbeLix.Billing.AppSettings.Model.EmailNotificationsSettings(),
                };
                var wizardSteps = new List<WizardStep>();
                foreach (var group in groups)
                {
                    // Each group's steps are appended in list order, so the combined wizard runs
                    // usage processor, server info, admin API endpoint, then email notifications.
                    var settingsGrpDef = GetSettingsGroupUIDef(settingsGrpSvc, group.SettingsGroupName);
                    wizardSteps.AddRange(settingsGrpDef.Wizard.Steps);
                }

                var wizard = new GenericWizard() { Steps = wizardSteps };
                var settingsUpdateOut = new SettingsUpdateOut() { SettingsId = settingsId };
                SettingsUpdateOutExtensions.SetWizard(settingsUpdateOut, wizard);

                return settingsUpdateOut;
            }
            else
            {
                throw new SelbeLixOpError("Unknown Settings Id: " + settingsId);
            }
        }

        /// <summary>
        /// Loads a group's UI definition and stamps its wizard step with the group name and the
        /// group's entity JSON. SingleOrDefault throws when a wizard has more than one step; with
        /// no steps the definition is returned untouched.
        /// </summary>
        private static SettingsGroupUIDef GetSettingsGroupUIDef(SettingsGroupService service,  string groupName)
        {
            var settingsGrpDef = service.GetUIDefinition(groupName);
            var settingsGrpEntityJson = service.GetEntityJson(groupName);
            var step = settingsGrpDef.Wizard.Steps.SingleOrDefault();
            if (step != null)
            {
                step.SettingsGroupName = groupName;
                step.EntityJson = settingsGrpEntityJson;
            }
            return settingsGrpDef;
        }
    }
}
