using System.Collections.Generic;

// The names DeploymentCostEstimationHelper reads: the billing settings it calls the billing API
// with (the vConnect settings of the UsageAndBilling group), the custom VM size names that
// VConnectDataContext.AddComputeInstance gives ("C-2Cores-4096MB"), the default billing meter names
// (setting BillingMeterNames) and its error texts.
namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public static class AppSettingsNames
    {
        public static class Type
        {
            public const string Billing = "UsageAndBilling";
            public const string CurrencySymbol = "CurrencySettings";
        }

        public static class Keys
        {
            public const string BILLING_API_URL = "BillingApiEndpoint";
            public const string BILLING_API_USERNAME = "BillingApiKey";
            public const string BILLING_API_PASSWORD = "BillingApiSecret";
            public const string CurrencySymbol = "CurrencySymbol";
            public const string CurrencyText = "CurrencyText";
        }
    }

    public static class AzureConstants
    {
        public const char CustomVMSizeSeperator = '-';
        // {0} cores, {1} currency symbol, {2} memory, {3} its unit.
        public const string CustomSizes = "Custom: CPU={0} Cores. Memory={2} {3}.";
        public const string MB = "MB";
        public const string Azure = "GB";
    }

    public static class PricingModelConstants
    {
        // A template parameter named "Meter_<billing meter name>" sends its value for that meter.
        public const string PrefixDropDownParamName = "Meter_";
        public const string BooleanTrue = "1";
        public static readonly string[] VCpuNames = { "CPU_CPUAllocationCount-Average" };
        public static readonly string[] MemoryForNames = { "MEMORY_MemoryAllocated-Average" };
        public static readonly string[] VolumeStorageNames = { "STORAGE_DiskSizeProvisioned-Average" };
    }

    public static class VConnectErrorMessages
    {
        public const string MissingBillingAPISettings = "The billing API settings (BillingApiEndpoint, BillingApiKey, BillingApiSecret) are not set.";
        public const string ExceptionOccurredDuringGettingDeploymentRequestCostEstimate = "Getting the deployment request's cost estimate failed: {0} {1}";
        public const string ExceptionOccurredDuringBuildingCostEstimationRequest = "Building the cost estimate request failed: {0} {1}";
    }

    public static class SelbeLixOpUtils
    {
        // The request form's custom parameter holding how long the deployment is wanted for.
        public const string CA_OP_INTERNAL_DURATION_PARAM_ID = "Duration";
    }
}

namespace SelbeLix.WAP.VConnect.Api.Common
{
    public static class ParamDefTypes
    {
        public const string ctBool = "Boolean";
    }
}
