/*
 * Every call first passes the license and CreateResourceTemplate feature checks and then works
 * through one data context that it saves once. VM-template manifests are parsed and their JSON
 * regenerated by ResourceTemplatesService, so for that type the stored JSON comes from the service
 * rather than from the raw upload.
 */
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnectServices.Protection;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// The tenant's own resource templates (scope Tenant, scope id the subscription): import and
    /// edit, as ResourceTemplatesController does for the admin's templates.
    /// </summary>
    public sealed partial class TenantController
    {
        private async Task ImportResourceTemplateInternal(string subscriptionId, ResourceTemplateImportData input)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(LicenseFeatures.CreateResourceTemplate);

            // A manifest carries its name; other types are stored as given under the new-template name.
            string name = ResourceTemplateBasicInfo.NewResourceTemplateName, json = input.TemplateJson;
            if (input.TemplateType == ResourceTemplateType.VConnectVmTemplate)
            {
                var definition = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(input.TemplateJson);
                name = definition.Name;
                json = ResourceTemplatesService.GetResourceTemplateJson(definition);
            }

            using (var dataContext = GetDataContext())
            {
                // The name check and the Add share one context and one SaveChangesAsync; the row
                // is stored with Tenant scope, the subscription as scope id and the current user
                // as author.
                dataContext.ValidateResourceTemplateName(subscriptionId, name);
                dataContext.AddResourceTemplate(name, json, input.TemplateType, CurrentUserName, input.TemplateParametersJson,
                    subscriptionId, ResourceTemplateScopeType.Tenant);
                await dataContext.SaveChangesAsync();
            }
        }

        private async Task EditResourceTemplateInternal(string subscriptionId, ResourceTemplateEditInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(LicenseFeatures.CreateResourceTemplate);

            using (var dataContext = GetDataContext())
            {
                // Only this subscription's tenant-only templates are searched, so an id belonging
                // to another subscription or to a global template gets the
                // ResourceTemplateIdNotExists error.
                var templateData = dataContext.GetTenantOnlyResourceTemplates(subscriptionId).FirstOrDefault(t => t.Id == input.ResourceTemplateId);
                if (templateData == null)
                {
                    throw new SelbeLixOpError(string.Format(VConnectResources.ResourceTemplateIdNotExists, input.ResourceTemplateId));
                }

                // A null Name keeps the current one; the name check runs only on a change, so
                // resubmitting the same name doesn't collide with the template itself.
                string name = input.Name ?? templateData.Name;
                if (name != templateData.Name)
                {
                    dataContext.ValidateResourceTemplateName(subscriptionId, name);
                }

                if (templateData.TemplateType == ResourceTemplateType.VConnectVmTemplate)
                {
                    // Manifests fall back to the stored JSON when no new JSON is sent, and the
                    // chosen name is written into the definition so that the JSON and the Name
                    // column agree; TemplateParametersJson stays as stored.
                    var definition = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(
                        string.IsNullOrEmpty(input.ResourceTemplateJson) ? templateData.ResourceTemplateJson : input.ResourceTemplateJson);
                    definition.Name = name;
                    templateData.ResourceTemplateJson = ResourceTemplatesService.GetResourceTemplateJson(definition);
                }
                else if (!string.IsNullOrEmpty(input.ResourceTemplateJson))
                {
                    // For other types, JSON and parameters are replaced together, and only when
                    // new JSON arrives; parameters sent alone are ignored.
                    templateData.ResourceTemplateJson = input.ResourceTemplateJson;
                    templateData.TemplateParametersJson = input.TemplateParametersJson;
                }

                templateData.Name = name;
                templateData.UpdatedDateTime = System.DateTime.UtcNow;
                await dataContext.SaveChangesAsync();
            }
        }
    }
}
