
/*
 * Azure VM migration settings: target name, whether to reuse an existing network and security
 * group, network parameters and ARM template JSON.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    public interface IAzureVmMigrationJobConfig
    {
        string TargetVmName { get; set; }

        bool UseExistingNetwork { get; set; }

        bool UseExistingNetworkSecurityGroup { get; set; }

        AzureNetworkParameters NetworkParameters { get; set; }

        string ArmTemplateJson { get; set; }
    }
}
