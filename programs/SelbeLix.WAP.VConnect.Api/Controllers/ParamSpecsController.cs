/*
 * Serves parameter specs over HTTP: it reads them, with static IP pools filled in by
 * VMTemplateDefsService, and it adds, updates, deletes and clones them. Each write first checks
 * the license for the product that the spec's ConnectionTypeHint maps to in ProductFeatures. It
 * then works through a VConnectDataContext that is disposed at the end of the call. Add and Update
 * store parameter definitions as JSON that ParamDefHelper encrypts. Each write clears the cached
 * output of Get, so later reads see the change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using WebAPI.OutputCache;
using SelbeLix.WAP.VConnect.Api.Service;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class ParamSpecsController : VConnectCommonController
    {
        /// <summary>
        /// Maps a spec's ConnectionTypeHint to the feature name passed to the license check; a hint
        /// not listed here makes the indexer throw KeyNotFoundException before any data is touched.
        /// </summary>
        protected readonly Dictionary<string, string> ProductFeatures = new Dictionary<string, string>
        {
            { "vSphereStorageConnection", "VMware" },
            { "vSphereConnection", "VMware" },
            { "HyperVConnection", "SCVMM" },
            { "OpenStackConnection", "OpenStack" },
            { "AwsConnection", "Aws" }
        };

        public ParamSpecsController() { }
        
        [HttpGet]
        public List<ParamSpecInfo> Get()
        {
            // When the database setting does not validate, callers get null rather than an empty
            // list.
            if (!RepositoryFactory.ValidateDbSetting()) return null; 
            List<ParamSpecInfo> items;
            using (VConnectDataContext context = GetDataContext())
            {
                items = context.GetParamSpecs().ToList().Select(itm => itm.ToApiParamSpecInfo()).ToList();
                // The converted list is handed to the service so static IP pool data is added
                // before the list is returned.
                new VMTemplateDefsService(RepositoryFactory, true).AddStaticIpPoolsToParamSpec(items);
            }
            return items;
        }

        [HttpGet]
        public List<ParamSpecInfo> GetConnectionParamSpecs(ConnectionTypeEnum connectionType)
        {
            using (VConnectDataContext context = GetDataContext())
            {
                return context.GetConnectionParamSpecs(connectionType);
            }
        }

        [HttpGet]
        public ParamDef GetSpecParamDef(int paramSpecId)
        {
            using (VConnectDataContext context = GetDataContext())
            {
                ParamDef paramDef = context.GetSpecParamDef(paramSpecId);
                // Static IP pools are assigned to the definition before it is returned.
                new VMTemplateDefsService(RepositoryFactory, true).AssignStaticIpPools(paramDef);
                return paramDef;
            }
        }

        [HttpPost]
        [InvalidateCacheOutput("Get")]
        public void Add(ParamSpecIn paramSpec)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations(ProductFeatures[paramSpec.ConnectionTypeHint]);

            var introDef = new ParamSpecData(paramSpec);
            ParamDef paramDefValues = paramSpec.ParamDef;
            // A spec created from a template keeps ParamDef as sent; otherwise the submitted
            // ParametersIn values are checked and merged into it.
            if (paramSpec.IsCreateFromTemplate == false)
                paramDefValues = ParamDefHelper.CheckAndMergeValuesWithParamDef(paramSpec.ParamDef,
                    paramSpec.ParametersIn, null);

            // The definition with its values is serialized to JSON and encrypted, and only the
            // encrypted text is stored on the record.
            string encryptedParamDefJson =
                                       ParamDefHelper.EncryptParamDef(ParamDefHelper.GetJson(paramDefValues));
            introDef.ParamDefJson = encryptedParamDefJson;
            introDef.ScopeString = paramSpec.Scope.ToString();

            using (var context = GetDataContext())
            {
                context.ParamSpecs.Add(introDef);
                context.SaveChanges();
            }
        }

        [HttpPut]
        [InvalidateCacheOutput("Get")]
        public void Update(ParamSpecIn paramSpec)
        {
            // The license is checked against the incoming hint, not the one stored for this spec.
            VConnectLicenseManager.CheckFeatureLicenseViolations(ProductFeatures[paramSpec.ConnectionTypeHint]);
            // Unlike Add, values are always merged here, with no template flag to skip it.
            ParamDef newParamDef = ParamDefHelper.CheckAndMergeValuesWithParamDef(paramSpec.ParamDef,
                paramSpec.ParametersIn, null);
            using (VConnectDataContext context = GetDataContext())
            {
                IParamSpecData paramDef = context.GetParamSpecs(paramSpec.Id);

                string encryptedParamDefJson = ParamDefHelper.EncryptParamDef(ParamDefHelper.GetJson(newParamDef));
                paramDef.ParamDefJson = encryptedParamDefJson;

                // With IsUpdateParamDefOnly set, only the encrypted definition changes, and the
                // name and hint fields keep their stored values.
                if ( !paramSpec.IsUpdateParamDefOnly) {
                    paramDef.Name = paramSpec.Name;
                    paramDef.OsTypeHint = paramSpec.OsTypeHint;
                    paramDef.ConnectionTypeHint = paramSpec.ConnectionTypeHint;
                }

                context.SaveChanges();
            }
        }

        [HttpPost]
        [InvalidateCacheOutput("Get")]
        public void Delete(ParamSpecInfo paramSpec)
        {
            // Delete takes the whole info object as a POST body because the license check needs
            // its ConnectionTypeHint as well as the Id.
            VConnectLicenseManager.CheckFeatureLicenseViolations(ProductFeatures[paramSpec.ConnectionTypeHint]);

            using (VConnectDataContext context = GetDataContext())
            {
                context.RemoveParamSpec(paramSpec.Id);
            }
        }

        [HttpPost]
        [InvalidateCacheOutput("Get")]
        public void Clone(ParamSpecInfo paramSpec)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations(ProductFeatures[paramSpec.ConnectionTypeHint]);

            using (VConnectDataContext context = GetDataContext())
            {
                context.CloneParamSpec(paramSpec);
            }
        }
    }
}
