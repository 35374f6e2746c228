/*
 * Turns stored vSphere VM template records into VMTemplateDef models and fills option lists in
 * their parameter definitions. The static MapVMTemplates and CreateVMTemplateDef parse each
 * template's parameter JSON and use its first parameter spec. When the flag is false they build a
 * user-input definition with size options, blank secure-string defaults, derive an express variant
 * and read custom properties. The instance methods then replace StaticIpPool and datastore option
 * lists with names read through the repository factory, opening and disposing a repository for
 * each lookup.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    class VMTemplateDefsService : AbstractService
    {
        /// <summary>
        /// Repositories are created from this factory per lookup and disposed inside a using block.
        /// </summary>
        private readonly IVConnectRepositoryFactory contextFactoryObj;

        public VMTemplateDefsService(IVConnectRepositoryFactory contextFactory, bool isAdminPortal) : base(isAdminPortal)
        {
            contextFactoryObj = contextFactory;
        }

        /// <summary>
        /// Produces one definition per template, in input order. Only the first entry of ParamSpecs
        /// is used, or null when there is none.
        /// </summary>
        public static List<VMTemplateDef> MapVMTemplates(IEnumerable<IVSphereVMTemplateDefData> vmTemplates, 
            List<IComputeInstanceData> sizes, bool isSubscription = false)
        {
            var vmTemplateDefs = new List<VMTemplateDef>();

            foreach (var vmTemplate in vmTemplates)
            {
                IVMTemplateParamSpecData vmTempParamSpecData = null;

                vmTempParamSpecData = vmTemplate.ParamSpecs.FirstOrDefault();

                var vmTemplateDef = CreateVMTemplateDef(isSubscription, vmTemplate, vmTempParamSpecData, sizes);

                vmTemplateDefs.Add(vmTemplateDef);
            }

            return vmTemplateDefs;
        }

        public static VMTemplateDef CreateVMTemplateDef(bool isSubscription, IVSphereVMTemplateDefData vmTemplate, 
            IVMTemplateParamSpecData vmTempParamSpecData, List<IComputeInstanceData> sizes)
        {

            // The template definition is parsed with its IsEncrypted flag, while the spec JSON
            // below is parsed without one.
            var paramDef = ParamDefHelper.GetParamDef(vmTemplate.TemplateParamDefString, vmTemplate.IsEncrypted);
            ParamDef paramSpecDef = null;
            ParamSpecOut paramSpec = null;

            if (vmTempParamSpecData != null)
            {
                var innerParamSpecData = vmTempParamSpecData.ParamSpec;
                paramSpecDef = ParamDefHelper.GetParamDef(innerParamSpecData.ParamDefJson);
                // The output exposes the sanitized result, while paramSpecDef itself is what
                // GetUserParamDef receives.
                var sanitizedParamSpecDef = ParamDefHelper.SanitizeSecureString(paramSpecDef);
                paramSpec = new ParamSpecOut()
                {
                    Id = innerParamSpecData.Id,
                    Name = innerParamSpecData.Name,
                    SpecParamDef = sanitizedParamSpecDef
                };
            }

            var userInputValuesParamDef = GetUserParamDef(isSubscription, sizes, paramDef, paramSpecDef); 

            // Blanks the defaults and options of SecureString parameters. When GetUserParamDef
            // returned paramDef itself, this clears it in place. The express result is cleared
            // again, so whatever the conversion returns carries none either.
            ClearOptionValues(userInputValuesParamDef);

            ParamDef paramDefExpress = ParamDefHelper.ConvertParamDefToExpress(userInputValuesParamDef);
            ClearOptionValues(paramDefExpress);
            var templateCustomProperties = vmTemplate.Connection != null ? vmTemplate.Connection.ConnectionName : null;
            const string CONSTPUBLISHEDBY = VConnectConstants.PublishedByProperty;

            var sourcevmTemplateId = vmTemplate.GetCustomProperty(CONSTPUBLISHEDBY);
            var isVMNameComputedParam = paramDef.GetParam(VConnectConstants.IsVMNameComputedParam, null);
            // True only when the parameter exists and its default parses as true.
            bool isVMNameComputed = isVMNameComputedParam != null && isVMNameComputedParam.DefaultValue.TryParseBool();
            // The socket count read here is stored as NumCoresPerSocket.
            var constNumsockets = GetNumberOfCPUSockets(paramDef);
            const string ConstTotalHardDiskSizeGB = VConnectConstants.CustomProperties.TotalHardDiskSizeGB;
            var totalHardDiskSizeGB = vmTemplate.GetCustomProperty(ConstTotalHardDiskSizeGB);

            const string ConstIsVMTemplatePublishedToGallery = VConnectConstants.CustomProperties.IsVMTemplatePublishedToGallery;
            var isVMTemplatePublishedToGallery = vmTemplate.GetCustomProperty(ConstIsVMTemplatePublishedToGallery);

            const string ConstPublishedName = VConnectConstants.CustomProperties.PublishedName;
            var internalPublishedName = vmTemplate.GetCustomProperty(ConstPublishedName);

            // TotalHardDiskSizeGB is 0 when the custom property is absent, but Int32.Parse throws
            // FormatException if it is present and not numeric. IsVMTemplatePublishedToGallery is
            // true only when its property is present and parses as true.
            var output =  new VMTemplateDef
            {
                Description = vmTemplate.Description,
                IsEnabled = vmTemplate.IsEnabled,
                Name = vmTemplate.Name,
                VMTemplateId = vmTemplate.VMTemplateId,
                DisplayName = vmTemplate.DisplayName,
                Platform = vmTemplate.Platform.ToString(),
                IsVMNameComputed = isVMNameComputed,
                TemplateType = vmTemplate.TemplateType,
                TemplateParamDef = userInputValuesParamDef,
                TemplateParamDefExpress = paramDefExpress,
                ConnectionId = vmTemplate.ConnectionId,
                VSphereConnectionName = templateCustomProperties,
                ConnectionType = vmTemplate.ConnectionType,
                NumCoresPerSocket = constNumsockets,
                TotalHardDiskSizeGB = totalHardDiskSizeGB != null ? Int32.Parse(totalHardDiskSizeGB) : 0,
                SourceTemplateId = sourcevmTemplateId,
                ParamSpec = paramSpec,
                IsVMTemplatePublishedToGallery = isVMTemplatePublishedToGallery != null && isVMTemplatePublishedToGallery.TryParseBool(),
                PublishedName = internalPublishedName
            };
            return output;
        }

        /// <summary>
        /// When the flag, passed in as isSubscription, is true, the stored definition is returned
        /// unchanged. Otherwise it is merged with the spec into a user-input definition.
        /// </summary>
        private static ParamDef GetUserParamDef(bool isAdminPortal, List<IComputeInstanceData> sizes, ParamDef paramDef, ParamDef paramSpecDef)
        {
            if (isAdminPortal)
            {
                return paramDef;
            }
            var userInputValuesParamDef = ParamDefHelper.ConvertParamDefToUserInput(paramDef, paramSpecDef);

            // The size parameter is looked up in the original definition, but its options are
            // filled into the user-input copy.
            var sizeParam = paramDef.GetParam(VConnectConstants.VMSizeParam, null);
            if (sizeParam != null)
            {
                SetSizeFromGridDefStore(userInputValuesParamDef, sizes);
            }

            return userInputValuesParamDef;
        }

        /// <summary>
        /// The break leaves only the current category's parameter loop, so every VMSize parameter
        /// in every category and section is visited. For a size named "Small" with 2 cores and 4096
        /// MB, the option pairs "Small" with "Small (vCPU: 2, Memory: 4096MB)".
        /// </summary>
        private static void SetSizeFromGridDefStore(ParamDef userInputValuesParamDef, List<IComputeInstanceData> sizes)
        {
            const string vmFlavorHintString = "{0} (vCPU: {1}, Memory: {2}MB)";
            foreach (var section in userInputValuesParamDef.Sections)
            {
                foreach (var category in section.Categories)
                {
                    foreach (var parameter in category.Parameters)
                    {
                        if (parameter.Name == VConnectConstants.VMSizeParam)
                        {
                            // A size parameter that already has options keeps them, and no sizes
                            // are added to it.
                            if (parameter.OptionValues.Count > 0)
                            {
                                break;
                            }

                            var sizeOptions = sizes.Select(size => new OptionValue(size.Name,
                                                                                string.Format(vmFlavorHintString, size.Name,
                                                                                    size.CPUCores, size.MemoryMB)));
                            parameter.OptionValues.AddRange(sizeOptions);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches parameters whose Type is exactly "SecureString" and nulls both their default and
        /// their option list.
        /// </summary>
        private static void ClearOptionValues(ParamDef paramDef)
        {
            foreach (var section in paramDef.Sections)
            {
                foreach (var category in section.Categories)
                {
                    foreach (var parameter in category.Parameters)
                    {
                        if (parameter.Type == "SecureString")
                        {
                            parameter.DefaultValue = null;
                            parameter.OptionValues = null;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Falls back to 1 when the parameter is missing or its default is not an integer: "4"
        /// gives 4, while "four" gives 1.
        /// </summary>
        private static int GetNumberOfCPUSockets(ParamDef paramDef)
        {
            var result = 1;
            var numCPUSocketsParam = paramDef.GetParam(VConnectConstants.NumCPUSocketsParam, null);
            if (numCPUSocketsParam == null)
            {
                return result;
            }
            if (!int.TryParse(numCPUSocketsParam.DefaultValue, out result))
            {
                // int.TryParse sets result to 0 on failure, so it has to be reset to 1 here.
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Only vSphere templates are changed, including their parameter spec definition when one
        /// exists. Other connection types pass through untouched.
        /// </summary>
        public void AddStaticIpPools(List<VMTemplateDef> vmTemplateDefs)
        {
            foreach (var vmTemplateDef in vmTemplateDefs)
            {
                switch (vmTemplateDef.ConnectionType)
                {
                    case ConnectionTypeEnum.VSphere:
                        {
                            AssignStaticIpPools(vmTemplateDef.TemplateParamDef);

                            if (vmTemplateDef.ParamSpec != null)
                            {
                                AssignStaticIpPools(vmTemplateDef.ParamSpec.SpecParamDef);
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Only the template definition gets datastores, not the parameter spec.
        /// ConnectionType.Value is read only in the vSphere case, where it has a value.
        /// </summary>
        public void AddDataStores(List<VMTemplateDef> vmTemplateDefs)
        {
            foreach (var vmTemplateDef in vmTemplateDefs)
            {
                switch (vmTemplateDef.ConnectionType)
                {
                    case ConnectionTypeEnum.VSphere:
                        {
                            var vSphereConnectionId = vmTemplateDef.ConnectionId;
                            var connectionType = vmTemplateDef.ConnectionType.Value;

                            AssignDataStores(vmTemplateDef.TemplateParamDef, vSphereConnectionId, connectionType);
                            break;
                        }
                }
            }
        }

        public void AddStaticIpPoolsToParamSpec(IEnumerable<ParamSpecInfo> paramSpecInfos)
        {
            foreach (var paramSpecInfo in paramSpecInfos)
            {
                // A hint that Enum.TryParse cannot read becomes Unknown, so that entry is skipped.
                switch (Enum.TryParse(paramSpecInfo.ConnectionTypeHint, out ConnectionTypeEnum hint) ? hint : ConnectionTypeEnum.Unknown)
                {
                    case ConnectionTypeEnum.VSphere:
                        {
                            AssignStaticIpPools(paramSpecInfo.ParamDef);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Returns early when there are no StaticIpPool parameters, which avoids a repository call.
        /// For each IpPool-typed one, the option list becomes the current pool names, and a default
        /// that was an old option but is no longer a pool is cleared. Old options A,B with default
        /// B and current pools A,C give options A,C and a null default.
        /// </summary>
        public void AssignStaticIpPools(ParamDef paramDef)
        {
            var staticIpPoolOptionValues = paramDef.GetParamsList("StaticIpPool", null);
            if (staticIpPoolOptionValues.Count == 0)
            {
                return;
            }

            // Pool names are fetched once per call and shared by every matching parameter.
            var ipPoolNames = GetIpPoolNames();

            foreach (var staticIpPoolOptionValue in staticIpPoolOptionValues)
            {
                if (staticIpPoolOptionValue.Type.Equals("IpPool"))
                {
                    // Computed before the options are replaced, because it needs the old list.
                    var removedIpPools = staticIpPoolOptionValue.OptionValues.Select(option => option.Value).ToList().Except(ipPoolNames).ToList();

                    staticIpPoolOptionValue.OptionValues = GetIpPoolOptionValues(ipPoolNames);

                    if (removedIpPools.Contains(staticIpPoolOptionValue.DefaultValue))
                    {
                        staticIpPoolOptionValue.DefaultValue = null;
                    }
                }
            }
        }

        /// <summary>
        /// Every matching parameter gets a fresh option list built from the same names. Unlike IP
        /// pools, defaults are not checked against the new list.
        /// </summary>
        public void AssignDataStores(ParamDef paramDef, int vSphereConnectionId, ConnectionTypeEnum connectionType)
        {
            var dataStoreOptionValues = paramDef.GetParamsList(VConnectConstants.CustomProperties.Datastore, null);
            if (dataStoreOptionValues.Count == 0)
            {
                return;
            }

            var datastores = GetDatastores(vSphereConnectionId, connectionType);

            foreach (var dataStoreValue in dataStoreOptionValues)
            {
                dataStoreValue.OptionValues = GetDatastoreOptionValues(datastores);
            }
        }

        private List<string> GetDatastores(int vSphereConnectionId, ConnectionTypeEnum connectionType)
        {
            var datastores = new List<string>();
            using (var repository = contextFactoryObj.Create())
            {
                // The names are stored as one comma-separated string and split without trimming,
                // so "ds1,ds2" gives two options. A null or empty string gives none.
                string vSphereConnectionDatastores = repository.GetVCenterConnectionDatastoresString(vSphereConnectionId, connectionType);
                if (!string.IsNullOrEmpty(vSphereConnectionDatastores))
                {
                    datastores = vSphereConnectionDatastores.Split(',').ToList();
                }
            }

            return datastores;
        }

        private List<string> GetIpPoolNames()
        {
            var ipNameList = new List<string>();
            using (var repository = contextFactoryObj.Create())
            {
                // ToList materializes the names before the repository is disposed.
                ipNameList = repository.GetIpPoolNames().ToList();
            }
            return ipNameList;
        }

        /// <summary>
        /// Each pool name serves as both the option's value and its text.
        /// </summary>
        private List<OptionValue> GetIpPoolOptionValues(List<string> optionValues)
        {
            var options = new List<OptionValue>();
            foreach (var value in optionValues)
            {
                options.Add(new OptionValue(value, value));
            }
            return options;
        }

        /// <summary>
        /// Each datastore name serves as both the option's value and its text.
        /// </summary>
        private List<OptionValue> GetDatastoreOptionValues(List<string> optionValues)
        {
            var options = new List<OptionValue>();
            foreach (var value in optionValues)
            {
                options.Add(new OptionValue(value, value));
            }
            return options;
        }
    }
}
