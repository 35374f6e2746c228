/*
 * Serves a Web API for global resource templates: it lists, imports, clones, edits, deletes and
 * exports them, and gathers the options for creating one. Templates of type VConnectVmTemplate are
 * parsed into a ResourceTemplateManifestV1 and stored re-serialized, with the manifest's Name kept
 * equal to the row's Name, while other types keep their JSON as given. Clone builds its copy as
 * import data and hands it to ImportResourceTemplate, so the copy passes through the same import
 * rules. Each action opens its own data context and saves before disposing it, and Import, Delete,
 * Clone and Edit invalidate the cached output of Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using Newtonsoft.Json;
using WebAPI.OutputCache;
using TextConstants = SelbeLix.WAP.VConnect.Common.VConnectResources;

namespace SelbeLix.Api.Controllers
{
    public class ResourceTemplatesController : VConnectCommonController
    {
        public ResourceTemplatesController()
        {
        }

        private OperationsTemplateStoreService CreateOperationsTemplateStoreService()
        {
            return new OperationsTemplateStoreService(RepositoryFactory);
        }

        private VConnectConnectionsService CreateVConnectConnectionsService()
        {
            return new VConnectConnectionsService(RepositoryFactory, true);
        }

        /// <summary>
        /// Builds a new service on every read of the property, so calls do not share one instance.
        /// </summary>
        protected ResourceTemplatesService ResourceTemplatesService
        {
            get
            {
                return new ResourceTemplatesService(RepositoryFactory, true);
            }
        }

        [HttpGet]
        public List<ResourceTemplateInfo> Get()
        {
            // An invalid database setting yields null rather than an empty list, so callers must
            // handle both.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;
            List<ResourceTemplateInfo> output = new List<ResourceTemplateInfo>();
            using (var dataContext = GetDataContext())
            {
                // ToList runs the query inside the using block, before the data context is
                // disposed.
                dataContext.GetGlobalResourceTemplates().ToList().ForEach(x => output.Add(new ResourceTemplateInfo(x)));
            }
            return output;
        }

        [HttpPost]
        [InvalidateCacheOutput("Get")]
        public async Task ImportResourceTemplate(ResourceTemplateImportData input)
        {
            if (input.TemplateType == ResourceTemplateType.VConnectVmTemplate)
            {
                var definition = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(input.TemplateJson);
                // A parameter with no Type is stored as "SimpleString": a manifest parameter with
                // Type "" or null reaches the database with Type "SimpleString".
                foreach (var pair in definition.Parameters)
                {
                    if (string.IsNullOrEmpty(pair.Value.Type))
                        pair.Value.Type = "SimpleString";
                }

                using (VConnectDataContext dataContext = GetDataContext())
                {
                    // The duplicate-name check is made only in this branch, so VM templates get
                    // unique names and other types do not.
                    if (dataContext.IsResourceTemplateExists(definition.Name))
                        throw new Exception(TextConstants.ResourceTemplateExists);
                    // The stored JSON is the re-serialized manifest with defaulted parameter
                    // types, not the raw input text.
                    dataContext.AddResourceTemplate(definition.Name, CreateJson(definition), input.TemplateType,
                        ResourceTemplateBasicInfo.OriginDefault, input.TemplateParametersJson, null, ResourceTemplateScopeType.Global);
                    await dataContext.SaveChangesAsync();
                }
            }
            else
            {
                using (VConnectDataContext dataContext = GetDataContext())
                {
                    // Other template types are stored with the placeholder name and the input JSON
                    // unchanged, without a name check.
                    dataContext.AddResourceTemplate(ResourceTemplateBasicInfo.NewResourceTemplateName, input.TemplateJson, input.TemplateType,
                        ResourceTemplateBasicInfo.OriginDefault, input.TemplateParametersJson, null, ResourceTemplateScopeType.Global);
                    await dataContext.SaveChangesAsync();
                }
            }
        }

        [HttpPost]
        public void CreateOrEditResourceTemplate(CreateResourceTemplateInput input)
        {
            // The user is read from the current HTTP context and passed on with null as the first
            // argument.
            ConnectedUserInfo user = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            ResourceTemplatesService.AddOrUpdateResourceTemplate(null, input, user);
        }

        [HttpPost]
        [InvalidateCacheOutput("Get")]
        public async Task Delete(ResourceTemplateRef resourceTemplateRef)
        {
            using (VConnectDataContext dataContext = GetDataContext())
            {
                // Every subscription connection is loaded into memory; each may hold a JSON list
                // of the templates it uses as a custom property.
                var connections = dataContext.SubscriptionConnections.ToList();
                bool templateUsed = false;
                foreach (var subscriptionConnectionsData in connections)
                {
                    var templatesJson =
                        subscriptionConnectionsData.GetCustomProperty(VConnectConstants.CustomProperties
                            .ResourceTemplates);
                    // Connections without the property, or with an empty value, cannot use the
                    // template and are skipped.
                    if (!string.IsNullOrEmpty(templatesJson))
                    {
                        var templatesInUse =
                            JsonConvert.DeserializeObject<List<ResourceTemplateBasicInfo>>(templatesJson);
                        if (templatesInUse != null)
                        {
                            // A single match anywhere is enough, so the scan stops at the first
                            // connection that lists this id.
                            if (templatesInUse.Any(template =>
                                template.ResourceTemplateId == resourceTemplateRef.ResourceTemplateId))
                            {
                                templateUsed = true;
                                break;
                            }
                        }
                    }
                }

                if (templateUsed)
                {
                    // Throwing here leaves the template in place, since nothing has been deleted
                    // or saved yet.
                    throw new SelbeLixOpError(
                        $"Resource template {resourceTemplateRef.ResourceTemplateId} is in use and cannot be deleted.");
                }

                dataContext.DeleteResourceTemplate(resourceTemplateRef.ResourceTemplateId);
                await dataContext.SaveChangesAsync();
            }
        }

        [HttpPost]
        [InvalidateCacheOutput("Get")]
        public async Task Clone(ResourceTemplateCloneInput input)
        {
            using (var dataContext = GetDataContext())
            {
                // A stored template is copied; when the id is not found, the copy is built from
                // JSON in the input instead.
                ResourceTemplateData existingTemplate = dataContext.GetResourceTemplate(input.ResourceTemplateId);
                if (existingTemplate != null)
                {
                    if (existingTemplate.TemplateType == ResourceTemplateType.VConnectVmTemplate)
                    {
                        var definition = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(existingTemplate.ResourceTemplateJson);
                        // The copy takes the new name inside its manifest, so the import's
                        // duplicate check tests the new name, not the source's.
                        definition.Name = input.Name;
                        ResourceTemplateImportData importInput = new ResourceTemplateImportData
                        {
                            TemplateJson = CreateJson(definition),
                            TemplateType = existingTemplate.TemplateType,
                            TemplateParametersJson = existingTemplate.TemplateParametersJson
                        };
                        // The import opens and saves through its own data context; the outer one
                        // here is only read from.
                        await ImportResourceTemplate(importInput);
                    }
                    else
                    {
                        // input.Name is not applied in this branch; the import stores the copy
                        // under the placeholder name for non-VM types.
                        ResourceTemplateImportData importInput = new ResourceTemplateImportData
                        {
                            TemplateJson = existingTemplate.ResourceTemplateJson,
                            TemplateType = existingTemplate.TemplateType,
                            TemplateParametersJson = existingTemplate.TemplateParametersJson
                        };
                        await ImportResourceTemplate(importInput);
                    }
                }
                else
                {
                    // With neither a stored template nor JSON in the input, nothing is created and
                    // no error is raised.
                    if (!string.IsNullOrEmpty(input.ResourceTemplateJson))
                    {
                        var definition = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(input.ResourceTemplateJson);
                        definition.Name = input.Name;
                        // Type and parameters are left unset, so the branch the import takes
                        // depends on the default TemplateType.
                        ResourceTemplateImportData importInput = new ResourceTemplateImportData
                        {
                            TemplateJson = CreateJson(definition)
                        };
                        await ImportResourceTemplate(importInput);
                    }
                }
            }
        }

        [HttpPost]
        [InvalidateCacheOutput("Get")]
        public async Task Edit(ResourceTemplateEditInput input)
        {
            using (var dataContext = GetDataContext())
            {
                // The name check skips the template being edited: renaming template 5 to "Web"
                // throws if template 7 is already "Web", while saving 5 under its own name passes.
                var existingTemplate = dataContext.GetGlobalResourceTemplates()
                    .Any(template => template.Name == input.Name && template.Id != input.ResourceTemplateId);
                if (existingTemplate)
                    throw new Exception(TextConstants.ResourceTemplateExists);

                ResourceTemplateData templateData = dataContext.GetResourceTemplate(input.ResourceTemplateId);
                // An unknown id changes nothing and reports no error.
                if (templateData != null)
                {
                    if (!string.IsNullOrEmpty(input.ResourceTemplateJson))
                    {
                        // For VM templates the new JSON is parsed so the name can be set inside
                        // it; stored parameters are left unchanged on this path.
                        if (templateData.TemplateType == ResourceTemplateType.VConnectVmTemplate)
                        {
                            var definition = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(input.ResourceTemplateJson);
                            // A null input.Name keeps the stored name, in the manifest as in the row.
                            definition.Name = input.Name ?? templateData.Name;
                            templateData.ResourceTemplateJson = CreateJson(definition);
                        }
                        else
                        {
                            // For other types the input parameters replace the stored ones, even
                            // when they are null.
                            templateData.ResourceTemplateJson = input.ResourceTemplateJson;
                            templateData.TemplateParametersJson = input.TemplateParametersJson;
                        }

                        // A null input.Name keeps the stored name.
                        templateData.Name = input.Name ?? templateData.Name;
                    }
                    else if (templateData.TemplateType == ResourceTemplateType.VConnectVmTemplate)
                    {
                        // With no new JSON, the stored manifest is re-serialized so its embedded
                        // name follows a rename of the row.
                        var definition = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(templateData.ResourceTemplateJson);
                        definition.Name = input.Name ?? templateData.Name;
                        templateData.Name = input.Name ?? templateData.Name;
                        templateData.ResourceTemplateJson = CreateJson(definition);
                    }
                    else
                    {
                        templateData.Name = input.Name ?? templateData.Name;
                        // With no JSON the stored JSON is kept, and the stored parameters unless
                        // new ones are given.
                        templateData.ResourceTemplateJson = input.ResourceTemplateJson ?? templateData.ResourceTemplateJson;
                        templateData.TemplateParametersJson = input.TemplateParametersJson ?? templateData.TemplateParametersJson;
                    }

                    // Saves synchronously, unlike the other mutating actions here.
                    dataContext.SaveChanges();
                }
            }
        }

        [HttpGet]
        public ResourceTemplateExportData ExportResourceTemplate(long resourceTemplateId)
        {
            using (var dataContext = GetDataContext())
            {
                // A missing template returns null from the final line, once the context is
                // disposed.
                ResourceTemplateData existingTemplate = dataContext.GetResourceTemplate(resourceTemplateId);
                if (existingTemplate != null)
                {
                    var templateDefData = new ResourceTemplateExportData
                    {
                        TemplateJson = existingTemplate.ResourceTemplateJson,
                        TemplateType = existingTemplate.TemplateType,
                        TemplateParametersJson = existingTemplate.TemplateParametersJson
                    };
                    return templateDefData;
                }
            }

            return null;
        }

        [HttpGet]
        public ResourceTemplateCreateOptions GetResourceTemplateCreateOptions()
        {
            List<VMTemplateDef> vmTemplates = new List<VMTemplateDef>();
            using (var dataContext = GetDataContext())
            {
                // Only enabled VM template definitions are offered, mapped together with the
                // compute instances.
                var vmTemplateDefDatas = dataContext.VMTemplateDefs.Where(x => x.IsEnabled).ToList();
                var computeInstances = dataContext.GetComputeInstances().ToList();
                var templatesInDb = VMTemplateDefsService.MapVMTemplates(vmTemplateDefDatas, computeInstances);
                vmTemplates.AddRange(templatesInDb);
            }

            // Operation templates come from a separate store service, not from this data context.
            return new ResourceTemplateCreateOptions()
            {
                VMTemplateDefs = vmTemplates,
                OperationTemplates = CreateOperationsTemplateStoreService().ListOperationTemplatesJSON()
            };
        }

        /// <summary>
        /// Every manifest written by this controller goes through this one serializer, so stored VM
        /// template JSON has a single format.
        /// </summary>
        private static string CreateJson(ResourceTemplateManifestV1 manifest)
        {
            return CustomJsonSerializer.SerializeJson(manifest);
        }
    }
}
