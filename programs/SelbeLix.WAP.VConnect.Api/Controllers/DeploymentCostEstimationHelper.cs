/*
 * Estimates the cost of a deployment request by turning each VM definition into a billing usage
 * record, sending the records to the billing service, and mapping the returned per-record cost
 * lists back onto the VMs. The constructor loads the supported meter names and builds the billing
 * client from app settings, so both are ready before any estimate is requested. Each usage record
 * takes its VM's list index as its Id, and MapEstimateCost uses that same index to find the VM's
 * costs. Resources come from template dropdown parameters, CPU cores, memory and disk size, and
 * each one is added only for meter names in the supported list.
 */
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelbeLix.WAP.VConnect.DataContracts;
using System.Security.Policy;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    using Billing.Common;
    using VConnect.Common;
    using Public.Contracts.VSphere;

    public class DeploymentCostEstimationHelper
    {
        /// <summary>
        /// Data source shared by every method here for app settings, meter names, templates and
        /// compute instance sizes.
        /// </summary>
        private readonly VConnectDataContext _context;

        private SelbeLixBillingApiClientProvider _billingApiClient;

        /// <summary>
        /// Loaded once in the constructor; every resource added to a usage record must match one of
        /// these names.
        /// </summary>
        private List<string> _supportedMeterNames;

        /// <summary>
        /// Meter names are loaded first, then the billing client is built; construction throws
        /// InvalidOperationException when the billing settings are incomplete.
        /// </summary>
        public DeploymentCostEstimationHelper(VConnectDataContext _context)
        {
            this._context = _context;
            this._supportedMeterNames = this._context.GetBillingMeterNames();
            InitializeBillingProvider();
        }

        /// <summary>
        /// Public, so it can be called again to rebuild the billing client from the current
        /// settings.
        /// </summary>
        public void InitializeBillingProvider()
        {
            var appSettings = this._context.GetAppSettings(AppSettingsNames.Type.Billing).ToList();

            var billingApiUrl = this.GetAppSettingValue(appSettings, AppSettingsNames.Keys.BILLING_API_URL);

            var billingApiUserName = this.GetAppSettingValue(appSettings, AppSettingsNames.Keys.BILLING_API_USERNAME);

            var billingApiPassword = this.GetAppSettingValue(appSettings, AppSettingsNames.Keys.BILLING_API_PASSWORD);

            // If any one of the three settings is null or empty, the helper cannot reach the
            // billing service and construction fails.
            if (billingApiUrl.IsNullOrEmpty() || billingApiUserName.IsNullOrEmpty() || billingApiPassword.IsNullOrEmpty())
            {
                throw new InvalidOperationException(VConnectErrorMessages.MissingBillingAPISettings);
            }

            this._billingApiClient = new SelbeLixBillingApiClientProvider(billingApiUrl, billingApiUserName, billingApiPassword);
        }


        /// <summary>
        /// Any exception from building the records, calling the billing service or mapping the
        /// result is logged and rethrown as SelbeLixOpError carrying only the original message.
        /// </summary>
        public async Task<DeploymentRequestCostEstimateOut> GetDeploymentRequestCostEstimate(string subscriptionId, CreateDeploymentRequestInput deploymentInfo)
        {
            try
            {
                var usageRecords = this.BuildUsageRecordInputs(subscriptionId, deploymentInfo);
                var result =
                    await this._billingApiClient.SelbeLixTenantClient.GetCostEstimateAsync(subscriptionId, usageRecords);

                return this.MapEstimateCost(deploymentInfo, result);
            }
            catch (Exception ex)
            {
                // The stack trace is written to the event log here because only the message is
                // carried into SelbeLixOpError.
                EventLogLogger.LogError(string.Format(VConnectErrorMessages.ExceptionOccurredDuringGettingDeploymentRequestCostEstimate, ex.Message, ex.StackTrace));
                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// Builds one VmEstimateCostInfo per VM definition, in input order, from the billing result
        /// keyed by record Id.
        /// </summary>
        private DeploymentRequestCostEstimateOut MapEstimateCost(CreateDeploymentRequestInput deploymentInfo, Dictionary<long, List<CostEstimateOut>> costEstimate)
        {
            var currency = this._context.GetAppSettings(AppSettingsNames.Type.CurrencySymbol).ToList();
            string currencySymbol = this.GetAppSettingValue(currency, AppSettingsNames.Keys.CurrencySymbol);
            string currencyText = this.GetAppSettingValue(currency, AppSettingsNames.Keys.CurrencyText);
            // Duration defaults to 1 and is replaced only when the internal duration custom
            // parameter is present.
            var deploymenDuration = 1;
            var duration = deploymentInfo.CustomParameters?.FirstOrDefault(p => p.Name == SelbeLixOpUtils.CA_OP_INTERNAL_DURATION_PARAM_ID);
            if (duration != null)
            {
                deploymenDuration = duration.Value.TryParseInt();
            }

            // ToDictionary throws on a duplicate VMTemplateId, and the later templates[...]
            // lookups throw KeyNotFoundException if a VM names a template missing from this set.
            var templates = this._context.GetVMTemplateDefs().ToDictionary(g => g.VMTemplateId, g => g);

            var estimateCost = new DeploymentRequestCostEstimateOut
            {
                Id = deploymentInfo.Id,
                Name = deploymentInfo.Name,
                ResourceGroupName = deploymentInfo.ResourceGroupName,
                Duration = deploymenDuration
            };

            for (int index = 0; index < deploymentInfo.VMDefs.Count; index++)
            {
                var item = deploymentInfo.VMDefs[index];

                var sizeString = string.Empty;
                // The int index is used as the long key that BuildUsageRecordInputs set as the
                // record Id; a missing key throws KeyNotFoundException, while a null list is
                // treated as empty.
                var result = costEstimate[index] ?? new List<CostEstimateOut>();

                // Custom sizes carry their values in the size string itself: segment 1 has the
                // Azure provider text removed (FillCPUCores sends the same segment as the core
                // count) and segment 2 is passed through ConvertMemoryBasedOnprovider with
                // AzureConstants.Azure, so a segment of 4096 becomes 4.
                if (item.ComputeInstanceSize.StartsWith(VConnectConstants.PrefixVMSize))
                {
                    var vmSizeValues = item.ComputeInstanceSize.Split(AzureConstants.CustomVMSizeSeperator);
                    sizeString = item.ComputeInstanceSize;
                    string provider = vmSizeValues[1].ToLower().Replace(VConnectConstants.ProvidersAzure, string.Empty)
                        .Trim();
                    string hardDiskInGB = vmSizeValues[2].ToLower().Replace(VConnectConstants.PatternToReplaceForMemoryMb, string.Empty)
                        .Trim();
                    var hardDisk = ConvertMemoryBasedOnprovider(hardDiskInGB.TryParseInt(), AzureConstants.Azure);
                    sizeString = string.Format(AzureConstants.CustomSizes, provider, currencySymbol, hardDisk, AzureConstants.Azure);
                }
                else
                {
                    // Standard sizes are looked up by name and formatted with the name, CPU cores
                    // and memory in MB.
                    var machineSizeInfo =
                        this._context.GetComputeInstances(p =>
                            p.Name == item.ComputeInstanceSize).FirstOrDefault();

                    sizeString = string.Format(VConnectConstants.PrefixStandardSize, machineSizeInfo.Name, machineSizeInfo.CPUCores, machineSizeInfo.MemoryMB);
                }
                var vmCostInfo = new VmEstimateCostInfo
                {
                    VmTemplateId = item.VMTemplateId,
                    VmName = item.VmName,
                    VmsCount = item.VmsCount,
                    TemaplateName = templates[item.VMTemplateId].DisplayName,
                    ConnectionId = templates[item.VMTemplateId].ConnectionId,
                    HardDiskSize = item.TotalHardDiskSizeGB,
                    VmSize = sizeString,
                    Duration = deploymenDuration,
                    Resources = result.ToDictionary(g => g.MeteredResourceName, g => g.Cost),
                    CurrencySymbol = result?.FirstOrDefault()?.CurrencySymbol,
                    CurrencyText = result?.FirstOrDefault()?.CurrencyText
                };

                estimateCost.VMDefCostInfo.Add(vmCostInfo);
            }

            return estimateCost;
        }

        /// <summary>
        /// The provider is upper-cased before comparison; MB returns the value unchanged, Azure
        /// uses integer division by 1024 (1536 gives 1), and any other provider gives 0.
        /// </summary>
        private long ConvertMemoryBasedOnprovider(int memoryInMb, string provider)
        {
            string flavorInfo = provider.ToUpper();

            switch (flavorInfo)
            {
                case AzureConstants.MB:
                    {
                        return memoryInMb;
                    }
                case AzureConstants.Azure:
                    {
                        return memoryInMb / 1024;
                    }
            }
            return 0;
        }

        /// <summary>
        /// Produces one UsageRecordIn per VM definition, with Id set to the VM's position so the
        /// cost result can be matched back by index.
        /// </summary>
        private List<UsageRecordIn> BuildUsageRecordInputs(string subscriptionId, CreateDeploymentRequestInput deploymentInfo)
        {
            int machinescount = deploymentInfo.VMDefs.Count;

            var usageRecordIn = new List<UsageRecordIn>();
            for (int i = 0; i < machinescount; i++)
            {
                try
                {
                    var vmDefInfo = deploymentInfo.VMDefs[i];
                    // Template definitions are fetched again for every VM; a missing template
                    // leaves templateInfo and paramSpec null for the sanitizer.
                    var templateInfo =
                        this._context.GetVMTemplateDefs().FirstOrDefault(p => p.VMTemplateId == vmDefInfo.VMTemplateId);
                    //Get the templates paramspecs for updated template we need to consider only first paramspec, others will2 be ignored.
                    var paramSpec = templateInfo?.ParamSpecs?.FirstOrDefault();
                    var templateParamValues = new ParameterValues();
                    // Without VM parameter values, an empty ParameterValues is passed to the
                    // sanitizer.
                    if (vmDefInfo.ParamValues != null)
                    {
                        templateParamValues = new ParameterValues { Values = this.MapCAOperationsValuesToBillingValues(vmDefInfo.ParamValues) };
                    }
                    var paramValues = ParamDefHelper.GetSanitizedParamValues(templateInfo, templateParamValues, paramSpec, false);
                    var usageRecordInItem = new UsageRecordIn
                    {
                        Id = i,
                        SubscriptionId = subscriptionId,
                        ServiceType = "IaaS",
                        ProviderName ="VSphere",
                        Resources = new Dictionary<string, string>()
                    };

                    // A parameter becomes a resource only when its name starts with the dropdown
                    // prefix and the name with the prefix removed is a supported meter.
                    foreach (var paramValue in paramValues?.Values)
                    {
                        string paramName = paramValue.Name.Replace(PricingModelConstants.PrefixDropDownParamName,string.Empty).Trim();

                        if (paramValue.Name.StartsWith(PricingModelConstants.PrefixDropDownParamName) && this._supportedMeterNames.Contains(paramName))
                        {
                            // Boolean parameters are reduced to the BooleanTrue constant when they
                            // parse as true, and to InvalidValue otherwise; all other types pass
                            // their raw value.
                            var value = paramValue.Type == Common.ParamDefTypes.ctBool
                                ? (paramValue.Value.TryParseBool()
                                    ? PricingModelConstants.BooleanTrue
                                    : VConnectConstants.InvalidValue)
                                : paramValue.Value;

                            // Dictionary.Add throws on a repeated meter name, which lands in the
                            // catch below.
                            usageRecordInItem.Resources.Add(paramName, value);
                        }
                    }

                    // Dropdown meters are added first, then CPU and memory meters, then volume
                    // storage; a meter name in more than one of these sets causes a duplicate-key
                    // exception.
                    this.FillCPUCores(vmDefInfo, usageRecordInItem);

                    this.FillRam(vmDefInfo, usageRecordInItem);

                    usageRecordIn.Add(usageRecordInItem);
                }
                catch (Exception e)
                {
                    // The stack trace is logged here, and only the message is passed to
                    // SelbeLixOpError.Throw.
                    EventLogLogger.LogError(string.Format(VConnectErrorMessages.ExceptionOccurredDuringBuildingCostEstimationRequest, e.Message, e.StackTrace));
                    SelbeLixOpError.Throw(e.Message);
                }
            }

            return usageRecordIn;
        }

        /// <summary>
        /// Core count and memory come from a standard size when the name matches one, otherwise
        /// from the segments of a custom size string; if neither applies, no CPU or memory meters
        /// are added.
        /// </summary>
        private void FillCPUCores(VirtualMachineDefIn vmDefInfo, UsageRecordIn usageRecordInItem)
        {
            var numCoresValue = VConnectConstants.InvalidValue;
            var ramValue = VConnectConstants.InvalidValue;
            var standardVmSize = this._context.GetComputeInstances(p => p.Name == vmDefInfo.ComputeInstanceSize).FirstOrDefault();
            if (standardVmSize == null)
            {
                if (!vmDefInfo.ComputeInstanceSize.StartsWith(VConnectConstants.PrefixVMSize))
                {
                    return;
                }

                var vmSizeValues = vmDefInfo.ComputeInstanceSize.Split(AzureConstants.CustomVMSizeSeperator);
                numCoresValue = vmSizeValues[1].ToLower().Replace(VConnectConstants.ProvidersAzure, string.Empty).Trim();
                ramValue = vmSizeValues[2].ToLower().Replace(VConnectConstants.PatternToReplaceForMemoryMb, string.Empty).Trim();
            }
            else
            {
                numCoresValue = standardVmSize.CPUCores.ToString();
                ramValue = standardVmSize.MemoryMB.ToString();
            }
            // Only supported meters that also appear in the vCPU and memory name sets receive the
            // core and memory values.
            var cpuMeterNames = this._supportedMeterNames.Where(p => PricingModelConstants.VCpuNames.Any(i => i == p)).Select(g => g).ToList();
            var ramMeterNames = this._supportedMeterNames.Where(p => PricingModelConstants.MemoryForNames.Any(i => i == p)).Select(g => g).ToList();
            this.FillResources(usageRecordInItem, cpuMeterNames, numCoresValue);
            this.FillResources(usageRecordInItem, ramMeterNames, ramValue);
        }

        /// <summary>
        /// Adds the same value under every meter name in the list; a null or empty list adds
        /// nothing.
        /// </summary>
        private void FillResources(UsageRecordIn usageRecordInItem, List<string> meterNames, string value)
        {
            if (!meterNames.IsNullOrEmpty())
            {
                foreach (var meterName in meterNames)
                {
                    usageRecordInItem.Resources.Add(meterName, value);
                }
            }
        }

        /// <summary>
        /// Fills the volume storage meters from the VM's total hard disk size converted from GB by
        /// multiplying by 1024, so "50" becomes "51200".
        /// </summary>
        private void FillRam(VirtualMachineDefIn vmDefInfo, UsageRecordIn usageRecordInItem)
        {
            var ramValue = VConnectConstants.InvalidValue;

            // An empty size leaves InvalidValue; a non-numeric size makes int.Parse throw
            // FormatException.
            if (!string.IsNullOrEmpty(vmDefInfo.TotalHardDiskSizeGB))
            {
                ramValue = (int.Parse(vmDefInfo.TotalHardDiskSizeGB) * 1024).ToString();
            }
            var ramMeterNames = this._supportedMeterNames.Where(p => PricingModelConstants.VolumeStorageNames.Any(i => i == p)).Select(g => g).ToList();
            if (!ramMeterNames.IsNullOrEmpty())
            {
                foreach (var ramMeter in ramMeterNames)
                {
                    usageRecordInItem.Resources.Add(ramMeter,ramValue);
                }
            }
        }

        /// <summary>
        /// Converts each operations ParamVal into a billing ParamVal with DataMapper.Map, keeping
        /// the input order.
        /// </summary>
        private List<ParamVal> MapCAOperationsValuesToBillingValues(List<SelbeLix.Operations.Common.ParamVal> values)
        {

            var operationParamVal = new List<ParamVal>();
            foreach (var item in values)
            {
                var paramVal = new ParamVal();
                SelbeLix.WAP.Billing.Common.DataMapper.Map(item, paramVal);
                operationParamVal.Add(paramVal);
            }
            return operationParamVal;
        }

        /// <summary>
        /// Returns the value of the first setting whose key matches, or null when none does.
        /// </summary>
        public string GetAppSettingValue(List<IAppSettingData> appSettings, string key)
        {
            var appSetting = appSettings.FirstOrDefault(p => p.Key == key);

            return appSetting?.Value;
        }
    }
}
