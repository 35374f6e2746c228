/*
 * Absolute path of the PowerShell data-source script for SPF subnets, fixed to one drive and IIS
 * site folder.
 */
namespace SelbeLix.WAP.Common
{
    public class SpfDataSourcesScriptConstants
    {
        public const string SpfSubnetDataSourcePath = @"C:\inetpub\MgmtSvc-SelbeLix-VConnect\DataSourceScripts\SpfVmCloud\SpfSubnetDataSource.ps1";
    }
}
