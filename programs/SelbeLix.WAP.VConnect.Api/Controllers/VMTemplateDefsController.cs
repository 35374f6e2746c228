/*
 * Serves Web API actions that list, add, update, clone and delete VM template definitions in the
 * VConnect database, update their published status, and return parameter definitions. Add and
 * Update merge the submitted parameter values into a parameter definition, optionally seeded from
 * a linked parameter spec, and check the total hard disk size default. They then store the
 * definition as encrypted JSON and link or unlink the spec in a second save. Add, Update, Delete
 * and Clone first run a feature license check keyed by connection type. Database actions open
 * their own data context per request, and Get and GetParamDef add static IP pools and datastores
 * through VMTemplateDefsService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.ApiClient;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.Common;
using VMTemplateDef = SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.VMTemplateDef;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.License;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

using System.Security.Cryptography;


namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// RepositoryFactory and GetDataContext are not declared here, so they come from the
    /// VConnectCommonController base and are used by every database action below.
    /// </summary>
    public class VMTemplateDefsController : VConnectCommonController
    {
        public VMTemplateDefsController() { }

        /// <summary>
        /// A new service is built on each call, so Get ends up with two separate instances for its
        /// two enrichment steps.
        /// </summary>
        private VMTemplateDefsService SetupVMTemplateDefsService()
        {
            return new VMTemplateDefsService(RepositoryFactory, true);
        }

        /// <summary>
        /// Gets parameter definations of specified parameter defination file.
        /// </summary>
        /// <param name="paramDefName">the param def file name</param>
        /// <param name="numNicCards">the number of NIC cards</param>
        /// <returns></returns>
        [HttpGet]
        public ParamDef GetParamDef(string paramDefName, int numNicCards)
        {
            var paramDef = TemplateParamDefFactory.GetTemplateParamDef(paramDefName, numNicCards);

            // The Azure check is a case-sensitive substring match on the file name, and a null
            // paramDefName throws here.
            if(paramDefName.Contains(VConnectKeys.Azure))
            {
                this.SetupVMTemplateDefsService().AssignStaticIpPools(paramDef);
            }

            return paramDef;
        }

        /// <summary>
        /// Gets the list of virtual machine templates.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public List<VMTemplateDef> Get()
        {
            //check if any pending DB upgrade is required 
            if (!RepositoryFactory.ValidateDbSetting())
            {
                // A failed database setting check returns a null body rather than an empty list,
                // so callers must handle null.
                return null;
            }

            List<VMTemplateDef> returnList;
            using (var db = GetDataContext())
            {
                // get template defs from the database...
                returnList = VMTemplateDefsService.MapVMTemplates(db.GetUITemplateDefs().ToList(), db.GetComputeInstances().ToList());
                // The results of these two calls are not assigned, so any static IP pool and
                // datastore data ends up on the items of returnList. Both calls run while the data
                // context is still open.
                this.SetupVMTemplateDefsService().AddStaticIpPools(returnList);
                this.SetupVMTemplateDefsService().AddDataStores(returnList);
            }
            return returnList;
        }

        /// <summary>
        /// Adds a new virtual machine template to VConnect database.
        /// </summary>
        /// <param name="template"></param>
        [HttpPost]
        public void Add(VMTemplateDefIn template)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations(
                        VConnectConstants.ProductFeatures[template.ConnectionType.Value]);

            using (var db = GetDataContext())
            {
                ParamDef paramDef = null;
                // A ParamSpecId of zero or less means no linked spec, and paramDef is then passed
                // to the merge as null.
                if (template.ParamSpecId > 0)
                {
                    paramDef = db.GetSpecParamDef(template.ParamSpecId);
                }
                ParamDef newParamDef = ParamDefHelper.CheckAndMergeValuesWithParamDef(template.TemplateParamDef, template.ParametersIn, paramDef);

                // Runs before anything is written, so a non-numeric disk size default rejects the
                // template without touching the database.
                this.ValidateTotalHardDiskSizeParam(VConnectKeys.TotalHardDiskSizeGB, newParamDef);

                // The merged definition is turned into JSON and encrypted, and the row is flagged
                // with IsEncrypted.
                string encryptedParamDef = ParamDefHelper.EncryptParamDef(ParamDefHelper.GetJson(newParamDef));
                // A null Platform defaults to Windows, and a null TemplateType defaults to
                // VMTemplate.
                var vMTemplateDef = new VMTemplateDefData()
                {
                    Description = template.Description,
                    IsEnabled = template.IsEnabled,
                    Name = template.Name,
                    VMTemplateId = template.VMTemplateId,
                    DisplayName = template.DisplayName,
                    Platform = template.Platform == null ? OSPlatform.Windows : ParsePlatformString(template.Platform),
                    TemplateParamDefString = encryptedParamDef,
                    IsEncrypted = true,
                    ConnectionId = template.ConnectionId,
                    TemplateType = template.TemplateType ?? UITemplateType.VMTemplate,
                    ConnectionType = template.ConnectionType
                };

                vMTemplateDef.SetCustomProperty(VConnectKeys.TotalHardDiskSizeGB, template.TotalHardDiskSizeGB.ToString());

                if (!string.IsNullOrEmpty(template.SourceTemplateId))
                {
                    vMTemplateDef.SetCustomProperty(VConnectKeys.SourceTemplateId, template.SourceTemplateId);
                }

                // The spec link is written in a second save, after the template row has been
                // saved, using the id that the saved entity carries.
                var returnDefData = db.VMTemplateDefs.Add(vMTemplateDef);

                db.SaveChanges();
                
                // if no paramspec specified...return
                if (template.ParamSpecId < 1)
                {
                    return;
                }
                else
                {
                    db.AddVMTemplateParamSpec(returnDefData.VMTemplateId, template.ParamSpecId);
                    db.SaveChanges();
                }
            }
        }


        /// <summary>
        /// Matching ignores case, names not in OSPlatform throw ArgumentException, and Enum.Parse
        /// also accepts numeric strings such as "3", even for values the enum does not define.
        /// </summary>
        private static OSPlatform ParsePlatformString(string platform)
        {
            return (OSPlatform)Enum.Parse(typeof(OSPlatform), platform, ignoreCase: true);
        }


        /// <summary>
        /// Updates a virtual machine template's details.
        /// </summary>
        /// <param name="template"></param>
        [HttpPut]
        public void Update(VMTemplateDefIn template)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations(
                        VConnectConstants.ProductFeatures[template.ConnectionType.Value]);

            using (var db = this.GetDataContext())
            {
                ParamDef paramDef = null;
                if (template.ParamSpecId > 0)
                {
                    paramDef = db.GetSpecParamDef(template.ParamSpecId);
                }

                ParamDef newParamDef = ParamDefHelper.CheckAndMergeValuesWithParamDef(template.TemplateParamDef, template.ParametersIn, paramDef);

                this.ValidateTotalHardDiskSizeParam(VConnectKeys.TotalHardDiskSizeGB, newParamDef);

                var oldTemplateDef = db.GetVMTemplateDef(template.VMTemplateId);

                string encryptedParamDef = ParamDefHelper.EncryptParamDef(ParamDefHelper.GetJson(newParamDef));
                // The encrypted parameter definition is always replaced, even when
                // IsUpdateParamDefOnly is set.
                oldTemplateDef.TemplateParamDefString = encryptedParamDef;
                oldTemplateDef.IsEncrypted = true;

                // With IsUpdateParamDefOnly set, the name, description, enabled flag, platform,
                // connection and disk size keep their stored values. A null Platform keeps the
                // stored platform in either mode.
                if (!template.IsUpdateParamDefOnly)
                {
                    oldTemplateDef.Description = template.Description;
                    oldTemplateDef.IsEnabled = template.IsEnabled;
                    oldTemplateDef.Name = template.Name;
                    oldTemplateDef.DisplayName = template.DisplayName;
                    oldTemplateDef.Platform = template.Platform == null ? oldTemplateDef.Platform : ParsePlatformString(template.Platform);
                    oldTemplateDef.ConnectionId = template.ConnectionId;
                    oldTemplateDef.ConnectionType = template.ConnectionType.Value;

                    oldTemplateDef.SetCustomProperty(VConnectKeys.TotalHardDiskSizeGB, template.TotalHardDiskSizeGB.ToString());
                }

                // Applied in both modes, but an empty SourceTemplateId never clears a stored one.
                if (!string.IsNullOrEmpty(template.SourceTemplateId))
                {
                    oldTemplateDef.SetCustomProperty(VConnectKeys.SourceTemplateId, template.SourceTemplateId);
                }

                db.SaveChanges();

                // This is the template's existing spec link, if any, read after the first save.
                var newParamSpec = db.GetVMTemplateParamSpec(oldTemplateDef.VMTemplateId);

                //if no new paramspec id, delete old paramspec
                if (template.ParamSpecId < 1)
                {
                    // With no requested spec and no existing link, there is nothing to remove and
                    // no second save.
                    if (newParamSpec == null)
                    {
                        return;
                    }
                    db.RemoveVMTemplateParamSpec(newParamSpec.Id, db);
                    db.SaveChanges();
                }
                else
                {
                    if (newParamSpec != null)
                    {
                        // An existing link is retargeted in place rather than removed and
                        // re-added.
                        newParamSpec.ParamSpecId = template.ParamSpecId;
                    }
                    else
                    {
                        db.AddVMTemplateParamSpec(template.VMTemplateId, template.ParamSpecId);
                    }
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Walks every section, category and parameter. Each parameter with the given name and a
        /// non-null default must match the digits pattern, or the operation stops with an error
        /// that also covers Update. A null default only ends the scan of the current category,
        /// because break leaves just the innermost loop.
        /// </summary>
        private void ValidateTotalHardDiskSizeParam(string paramName, ParamDef paramDef)
        {
            foreach (var section in paramDef.Sections)
            {
                foreach (var category in section.Categories)
                {
                    foreach (var param in category.Parameters)
                    {
                        if (param.Name != paramName)
                            continue;

                        if (param.DefaultValue == null)
                            break;

                        // The regex is built again for each matching parameter.
                        Regex numericMatcher = new Regex(VConnectConstants.RegexList[VConnectConstants.RegexIndexDigits]);
                        if (!numericMatcher.IsMatch(param.DefaultValue))
                        {
                            throw new SelbeLixOpError(
                                string.Format("A template with invalid value for parameter {0} cannot be added.", paramName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the specified virtual machine template.
        /// </summary>
        /// <param name="template"></param>
        [HttpPost]
        public void Delete(VMTemplateDef template)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations(
                        VConnectConstants.ProductFeatures[template.ConnectionType.Value]);

            // The flag is set once any subscription connection of this type and connection id
            // lists the template among its used templates.
            bool flag = false;

            using (var db = this.GetDataContext())
            {
                var UsedConnectionsList =
                    db.GetSubscriptionConnectionInfos(template.ConnectionType.Value, template.ConnectionId).ToList();

                foreach (var item in UsedConnectionsList)
                {
                    // The property holds a JSON array of VMTemplateBasicInfo. An empty value is
                    // skipped, and the JSON literal null deserializes to null and is also skipped.
                    string propertyValue = item.GetCustomProperty(VConnectKeys.UsedTemplateIDs);
                    if (string.IsNullOrEmpty(propertyValue))
                    {
                        continue;
                    }
                    var templateIdsList = JsonConvert.DeserializeObject<List<VMTemplateBasicInfo>>(propertyValue);

                    if (templateIdsList == null)
                    {
                        continue;
                    }
                    else if (templateIdsList.Any(id => id.VMTemplateId == template.VMTemplateId))
                    {
                        flag = true;
                        break;
                    }
                }

                if (flag)
                {
                    throw new SelbeLixOpError(
                        string.Format("The VM Template '{0}' cannot be deleted. It is currently present in at least one VM subscription request", template.DisplayName));
                }

                // Reached only when no subscription references the template, and removal is by id
                // alone.
                db.Remove(template.VMTemplateId);
            }
        }

        /// <summary>
        /// Copies an existing template under a new display name, along with the template's
        /// parameter spec links.
        /// </summary>
        [HttpPost]
        public void Clone(VMTemplateBasicInfo input)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations(
                        VConnectConstants.ProductFeatures[input.ConnectionType]);

            using (var db = GetDataContext())
            {
                // Include loads the spec links so they can be copied. AsNoTracking leaves the
                // entity detached, so resetting its id to 0 and adding it inserts a new row
                // instead of changing the source.
                var template =
                    db.VMTemplateDefs.Include("ParamSpecs").AsNoTracking().FirstOrDefault(x => x.VMTemplateId == input.VMTemplateId);

                if (template == null)
                {
                    throw new SelbeLixOpError(
                        string.Format("Invalid Template Id '{0}' selected. Please verify VM Template configuration.", input.VMTemplateId));
                }

                template.VMTemplateId = 0;
                template.DisplayName = input.DisplayName;
                // The clone starts with Status set to "False", whatever the source's status was.
                template.SetCustomProperty(VConnectKeys.Status, bool.FalseString);

                VMTemplateDefData returnDefData = db.VMTemplateDefs.Add(template);

                db.SaveChanges();
                
                if (template.ParamSpecs.Count < 1)
                {
                    return;
                }
                else
                {
                    // Each new link points at the clone's id but keeps the source's ParamSpecId.
                    var newParamSpecs = template.ParamSpecs.Select(x =>
                            new VMTemplateParamSpecData() { VMTemplateId = returnDefData.VMTemplateId, ParamSpecId = x.ParamSpecId });

                    db.VMTemplateParamSpecs.AddRange(newParamSpecs);
                }
            }
        }

        //Updating published name and published status
        [HttpPut]
        public void UpdateVMTemplatePublishedStatus(PublishStatusInput templates)
        {
            using (var db = GetDataContext())
            {
                // Loads the connection's templates once, and each resource is then matched against
                // this list in memory.
                var vmTemplateDefs = db.GetVMTemplateDefs(templates.ConnectionId, true);

                foreach (var rd in templates.ResourceDetails)
                {
                    // Each ResourceId is expected to be among the connection's templates. No null
                    // check is made before writing properties.
                    var updatedVmTemplateDef = vmTemplateDefs.FirstOrDefault(x => x.VMTemplateId == rd.ResourceId);

                    // Every listed resource gets the same status string but its own published
                    // name.
                    updatedVmTemplateDef.SetCustomProperty(VConnectKeys.Status, templates.Status.ToString());
                    updatedVmTemplateDef.SetCustomProperty(VConnectKeys.PublishedName, rd.PublishedName);
                }

                // One save commits the changes for all listed resources together.
                db.SaveChanges();
            }
        }
    }
}
