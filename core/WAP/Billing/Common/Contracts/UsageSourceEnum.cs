/*
 * Usage sources. None is 0, WAP is 10, and the rest run from 100 to 1700 in steps of 100.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public enum UsageSourceEnum
    {
        None,
        WAP = 10,
        Extension = 100,
        Csp = 200,
        CspUsage = 300,
        AzureStackUsage = 400,
        AzureUsage = 500,
        ResourceUtilization = 600,
        CommvaultUsage = 700,
        VConnectUsage = 800,
        Aws = 900,
        // Source names the usage aggregator's processors write and read (stored by name).
        System = 1000,
        ServiceManagement = 1100,
        MeteredResources = 1200,
        LicenseGenerator = 1300,
        CSPUsage = 1400,
        AzureMandateUsage = 1500,
        VConnect = 1600,
        UsageExtension = 1700
    }
}
