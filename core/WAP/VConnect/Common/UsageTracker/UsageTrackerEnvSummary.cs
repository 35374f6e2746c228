/*
 * Plain data holder for an environment snapshot in a usage report: database and assembly version
 * strings plus counts of connections, templates, VM configs and Azure Stack subscriptions, and
 * flags for Hyper-V and VMware backups.
 */
namespace SelbeLix.WAP.VConnect.Common.UsageTracker
{
    public class UsageTrackerEnvSummary
    {
        public UsageTrackerEnvSummary()
        {

        }

        public string DatabaseVersion {get; set;}

        public string AssemblyVersion { get; set; }

        public int TotalConnections { get; set; }

        public int TotalWindowsTemplates { get; set; }

        public int TotalLinuxTemplates { get; set; }

        public int TotalVMConfigs { get; set; }

        public int TotalErrorVMConfigs { get; set; }

        public bool IsHyperVBackupsEnabled { get; set; }

        public bool IsVMwareBackupsEnabled { get; set; }

        public int TotalAzureStackSubscriptions { get; set; }
    }
}
