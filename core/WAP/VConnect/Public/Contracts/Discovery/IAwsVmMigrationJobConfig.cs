
/*
 * Settings for a VM migration job to AWS: target VM name, platform, network and storage
 * parameters, instance type, OS disk name and architecture.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery 
{
    public interface IAwsVmMigrationJobConfig
    {
        string TargetVmName { get; set; }

        string Platform { get; set; }

        AwsNetworkParameters NetworkParameters { get; set; }

        AwsStorageParameters StorageParameters { get; set; }

        string InstanceType { get; set; }

        string OsDiskName { get; set; }

        string Architecture { get; set; }
    }
}
