/*
 * Builds a resource template from a user's list of VM, script and runbook roles, then stores it as
 * JSON in the repository, either as a new row or over an existing one. AddOrUpdateResourceTemplate
 * turns each role into a resource definition and, for VM roles, adds selectable OS-size and
 * disk-count parameters. It wraps the definitions in a manifest and serializes it. On edit it also
 * reloads the stored manifest, so empty secure-string values are carried over from it instead of
 * being wiped. The admin flag given to the constructor decides which templates can be found and
 * which scope new rows get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Common;
using ParamVal = SelbeLix.WAP.Common.ParamVal;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class ResourceTemplatesService : AbstractService
    {
        /// <summary>
        /// Factory for repository contexts; each call to AddOrUpdateResourceTemplate opens its own
        /// context and disposes it at the end of the using block.
        /// </summary>
        private readonly IVConnectRepositoryFactory bcr;

        /// <summary>
        /// isAdmin goes to the base class and, through IsAdmin, selects admin-scoped or
        /// tenant-scoped templates for both lookup and insert.
        /// </summary>
        public ResourceTemplatesService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin)
            : base(isAdmin)
        {
            bcr = repositoryFactory;
        }

        /// <summary>
        /// Changes are saved only by the single SaveChanges at the end, so a failed lookup or name
        /// validation throws before anything is persisted.
        /// </summary>
        public void AddOrUpdateResourceTemplate(string subscriptionId, CreateResourceTemplateInput input, ConnectedUserInfo userInfo)
        {
            ResourceTemplateData resourceTemplateData = null;

            using (var db = bcr.Create())
            {
                if (input.isAdd == false)
                {
                    // Admins can only edit admin-scoped templates; tenants can only edit their own
                    // tenant-scoped templates whose ScopeId equals subscriptionId.
                    if (IsAdmin)
                    {
                        resourceTemplateData = db.ResourceTemplates.FirstOrDefault(m => m.Id == input.Id && m.Scope == ResourceTemplateScopeType.Admin);
                    }
                    else
                    {
                        resourceTemplateData = db.ResourceTemplates.FirstOrDefault(m => m.Id == input.Id && m.Scope == ResourceTemplateScopeType.Tenant && m.ScopeId == subscriptionId);
                    }

                    // resourceTemplateData stays non-null past this point on the edit path; the
                    // update branch below reads its stored JSON.
                    if (resourceTemplateData == null)
                    {
                        throw new SelbeLixOpError(String.Format(VConnectResources.ResourceTemplateIdNotExists, input.Id));
                    }

                    // validate resource template name if name is different than previous name
                    if (resourceTemplateData.Name != input.Name)
                    {
                        db.ValidateResourceTemplateName(subscriptionId, input.Name);
                    }
                }
                else
                {
                    db.ValidateResourceTemplateName(subscriptionId, input.Name);
                }

                // rType collects the manifest's parameter definitions keyed by name, and
                // resourceDefBuilder collects one resource definition per accepted role, in input
                // order.
                var rType = new ResourceTemplateParameters();
                List<ResourceDef> resourceDefBuilder = new List<ResourceDef>();

                foreach (var item in input.ResourceRoles)
                {
                    // When ParamValues is non-null, this is the caller's own list, so the entries
                    // appended below also appear in input.ResourceRoles.
                    List<ParamVal> enteredValues = item.ParamValues != null ? item.ParamValues : new List<ParamVal>();

                    if (item.Type == StringConstants.TagResourceVM)
                    {
                        var vmTempDef = db.VMTemplateDefs.FirstOrDefault(m => m.VMTemplateId == item.TemplateId);

                        // A VM role whose template has no VMTemplateDefs row produces no resource
                        // definition and no parameters; it is dropped without an error.
                        if (vmTempDef != null)
                        {
                            var conType = ConnectionString(vmTempDef.ConnectionType);
                            // write the osType string as we process for a user convenience
                            int? freeCoresId = db.GetComputeInstance(1, 256, null)?.Id;
                            // The OS-type parameter name is the role name plus a fixed suffix, and
                            // the role's setting refers to it as "${name}" so the value is chosen
                            // when the template is used.
                            string osTypeName = item.Name + StringConstants.ParamValueVmOsTypeSuffix;
                            var osTypeParam = new ParamVal
                            {
                                Name = StringConstants.KeyVmOsType,
                                Value = "${" + osTypeName + "}",
                                Type = StringConstants.ParamValueVmAllowedValue
                            };
                            enteredValues.Add(osTypeParam);

                            // Two roles with the same name map to the same key; only the first
                            // adds the definition, so the Add call does not throw on a duplicate
                            // key.
                            if (rType.ContainsKey(osTypeName) == false)
                            {
                                // Offers only enabled, non-user-defined instances in the group
                                // matching the VM's connection type, excluding the general-purpose
                                // name and guest category. Each entry is the instance name, a
                                // semicolon, then cores and memory with their tags, e.g. "Small;2"
                                // + vCPU tag + ", 4096" + MB tag.
                                var osNameParmAllowSource = db.ComputeInstances.Where(m => m.ComputeInstanceGroup == conType && freeCoresId != m.Id
                                        && m.Name != StringConstants.GeneralPurpose && m.Category != StringConstants.CategoryGuest
                                        && m.IsEnabled && !m.IsUserDefined).Select(m => m.Name + ";" + m.CPUCores + StringConstants.TagVcpu + ", " + m.MemoryMB + StringConstants.TagMemMB);

                                // The query runs here, while the context is still open, and its
                                // result is copied into the list.
                                var osAllowedValues = new List<string>(osNameParmAllowSource);

                                rType.Add(osTypeName, new ResourceTemplateParameterDef
                                {
                                    Type = StringConstants.StringTyoe,
                                    AllowedValues = osAllowedValues,
                                    IsConfigurable = true
                                });
                            }

                            // write the disk string as we process for a user convenience
                            string diskName = item.Name + StringConstants.ParamValueDiskNameSuffix;

                            var diskParam = new ParamVal
                            {
                                Name = StringConstants.KeyVmDiskArray,
                                Value = "${" + diskName + "}",
                                Type = StringConstants.ParamValueDiskArray
                            };
                            enteredValues.Add(diskParam);

                            // The disk-count parameter always offers the strings "1" through "10".
                            List<string> allowedValues = new List<string>();

                            for (int i = 1; i <= 10; i++)
                            {
                                allowedValues.Add(i.ToString());
                            }

                            if (rType.ContainsKey(diskName) == false)
                            {
                                rType.Add(diskName, new ResourceTemplateParameterDef
                                {
                                    Type = StringConstants.StringTyoe,
                                    AllowedValues = allowedValues,
                                    IsConfigurable = true
                                });
                            }

                            // Each VM setting ends with the VM template id, so the stored resource
                            // points back to the template it was built from.
                            enteredValues.Add(new ParamVal { Name = StringConstants.KeyVirtualMachineTemplateId, Value = item.TemplateId.ToString(), Type = StringConstants.ParamValueVmAllowedValue });
                            resourceDefBuilder.Add(new ResourceDef
                            {
                                Name = item.Name,
                                Properties = new ResourceDefProperties { { Settings.Key, new Settings(enteredValues) } },
                                Type = StringConstants.TagResourceVM
                            });
                        }
                    }
                    else if (item.Type == StringConstants.TagResourceScript)
                    {
                        enteredValues.Add(new ParamVal { Name = StringConstants.KeyScriptId, Type = StringConstants.ParamValueVmAllowedValue, Value = item.TemplateId.ToString() });
                        resourceDefBuilder.Add(new ResourceDef
                        {
                            Name = item.Name,
                            Properties = new ResourceDefProperties { { Settings.Key, new Settings(enteredValues) } },
                            Type = StringConstants.TagResourceScript
                        });
                    }
                    else
                    {
                        enteredValues.Add(new ParamVal { Name = StringConstants.KeyRunbookTemplateId, Type = StringConstants.ParamValueVmAllowedValue, Value = item.TemplateId.ToString() });
                        resourceDefBuilder.Add(new ResourceDef
                        {
                            Name = item.Name,
                            Properties = new ResourceDefProperties { { Settings.Key, new Settings(enteredValues) } },
                            Type = StringConstants.TagResourceRunbook
                        });
                    }
                }

                // Parameters holds only the definitions generated for VM roles; values the user
                // entered stay inside each resource's settings.
                var template = new ResourceTemplateManifestV1
                {
                    Name = input.Name,
                    Resources = resourceDefBuilder,
                    Parameters = rType
                };

                // build referenced parameters list
                template.BuildReferencedParameters();

                // for json serializer
                var inputRt = CustomJsonSerializer.SerializeJson(template);

                // Admin rows still store subscriptionId as ScopeId; only the tenant lookup above
                // filters on it.
                ResourceTemplateScopeType scopeType = IsAdmin ? ResourceTemplateScopeType.Admin : ResourceTemplateScopeType.Tenant;

                if (input.isAdd == true)
                {
                    db.ResourceTemplates.Add(new ResourceTemplateData
                    {
                        Name = input.Name,
                        ResourceTemplateJson = inputRt,
                        Scope = scopeType,
                        ScopeString = scopeType.ToString(),
                        ScopeId = subscriptionId,
                        CreatedBy = userInfo.UserId,
                        CreatedDateTime = DateTime.UtcNow,
                        UpdatedDateTime = DateTime.UtcNow
                    });
                }
                else
                {
                    // Both manifests are parsed from JSON, so the merge below works on a fresh
                    // object graph from inputRt rather than on template itself.
                    var existingTemplate = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(resourceTemplateData.ResourceTemplateJson);
                    var updatedTemplate = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(inputRt);

                    // Runs before the name is updated and before the JSON is written, so restored
                    // secure defaults are included in what is saved.
                    UpdateExistingSecureStringParams(updatedTemplate, existingTemplate);

                    // for edit scenario, we need to preserve the resourcedef properties settings for all existing resources that are attached with catelog item
                    // as we do not need to inherit them from template during editing.
                    UpdateTemplateResourceProperties(updatedTemplate, existingTemplate);

                    // template can just have a name property change as well, so update the name property of the manifest if required for that case too.
                    updatedTemplate.Name = input.Name ?? updatedTemplate.Name;
                    resourceTemplateData.Name = input.Name;
                    // Serialized with the same serializer as the insert path, so added and edited
                    // rows store the same JSON format.
                    resourceTemplateData.ResourceTemplateJson = GetResourceTemplateJson(updatedTemplate);
                }

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Maps a VM connection type to the instance-group string used to filter ComputeInstances.
        /// Null or an unlisted value gives null, so the filter then compares ComputeInstanceGroup
        /// with null.
        /// </summary>
        private string ConnectionString(ConnectionTypeEnum? p)
        {
            if (p == null)
                return null;

            switch (p)
            {
                case ConnectionTypeEnum.Azure:
                    return StringConstants.Azure;
                case ConnectionTypeEnum.Aws:
                    return StringConstants.AWS;
                case ConnectionTypeEnum.OpenStack:
                    return StringConstants.OpenStack;
                default:
                    return null;
            }
        }

        /// <summary>
        /// UpdateTemplateResourceProperties
        /// </summary>
        /// <param name="template"></param>
        /// <param name="existingTemplate"></param>
        public static void UpdateTemplateResourceProperties(
            ResourceTemplateManifestV1 template, ResourceTemplateManifestV1 existingTemplate)
        {
            // we have to avoid override of node resource properties.
            foreach (var newResource in template.Resources)
            {
                // Resources are matched only by name; a renamed or new resource has no match and
                // keeps its newly built settings.
                var existingResourceDef = existingTemplate.Resources.FirstOrDefault(m => m.Name == newResource.Name);

                if (existingResourceDef != null)
                {
                    foreach (var newResourceProperty in newResource.Properties)
                    {
                        // Values flow from the existing resource into the new property object, so
                        // the new template is what changes.
                        SetSettingsPropertyInResource(existingResourceDef, newResourceProperty);
                    }
                }
            }
        }

        /// <summary>
        /// SetSettingsPropertyInResource
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="resourceProperty"></param>
        private static void SetSettingsPropertyInResource(ResourceDef resource, KeyValuePair<string, IResourceDefProperty> resourceProperty)
        {
            // Get the matching property and override the respective values.
            if (resource.Properties.Any(m => m.Key == resourceProperty.Key) == false)
            {
                // Nothing is copied when the existing resource has no property under the same key.
                return;
            }

            // newVm
            var newSettingsProperties = resourceProperty.Value.GetPropertyValues().ToList();

            // existing vm
            var existingSettingsProperty = resource.Properties.First(m => m.Key == resourceProperty.Key).Value.GetPropertyValues().ToList();

            // The loop runs over a snapshot list, so the SetPropertyValue calls on the new
            // property do not change the sequence being iterated.
            foreach (var newProp in newSettingsProperties)
            {
                // if param is secure string and does not have a value ignore processing it
                if (newProp.Type == StringConstants.ParamValueSecureString && String.IsNullOrEmpty(newProp.Value))
                {
                    // Example: a new secure-string setting with an empty value and an existing
                    // setting of the same name with value "abc" gives the new setting "abc". With
                    // no match, it stays empty.
                    var value = existingSettingsProperty.FirstOrDefault(m => m.Name == newProp.Name);
                    if (value != null)
                    {
                        resourceProperty.Value.SetPropertyValue(newProp.Name, value.Value);
                    }
                    // Settings that are not secure strings, or that have a value, are left as
                    // entered and replace the old ones.
                    continue;
                }

                // else it will have a default value, so it will override it.
            }
        }

        /// <summary>
        /// Keeps the existing default values of secure string parameters left empty.
        /// </summary>
        /// <param name="template"></param>
        /// <param name="existingTemplate"></param>
        public static void UpdateExistingSecureStringParams(ResourceTemplateManifestV1 template, ResourceTemplateManifestV1 existingTemplate)
        {
            // compare params with existing template
            // if the type is secureString, then use existing value.
            foreach (var item in template.Parameters)
            {
                // All four conditions must hold. The parameter is a secure string with an empty
                // default, the stored template has the same key, and the stored default is
                // non-empty. Only then is the old default copied. An edit can therefore leave a
                // secure value blank without erasing it, but cannot clear it.
                if (item.Value.Type == StringConstants.ParamValueSecureString &&
                    String.IsNullOrEmpty(item.Value.DefaultValue) &&
                    existingTemplate.Parameters.ContainsKey(item.Key) &&
                    String.IsNullOrEmpty(existingTemplate.Parameters[item.Key].DefaultValue) == false)
                {
                    // Only the value object's property changes, not the dictionary, so the foreach
                    // over Parameters stays valid.
                    item.Value.DefaultValue = existingTemplate.Parameters[item.Key].DefaultValue;
                }
            }
        }

        /// <summary>
        /// Get the Resource Template JSON from UI object
        /// </summary>
        /// <param name="inputRt"></param>
        /// <returns></returns>
        public static String GetResourceTemplateJson(ResourceTemplateManifestV1 inputRt)
        {
            // Used by the edit path so the saved JSON comes from the same serializer as newly
            // added templates.
            return CustomJsonSerializer.SerializeJson(inputRt);
        }
    }
}
