namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Input for AWS discovery and migration jobs
    /// </summary>
    public class AwsMigrationJobInput : MigrationJobInput
    {
        /// <summary>
        /// Provide the storage parameters for the migration jobs
        /// </summary>
        public AwsStorageParameters StorageParameters { get; set; }
    }

    /// <summary>
    /// AWS Storage parameters to be used for AWS migration operation
    /// </summary>
    public class AwsStorageParameters
    {
        /// <summary>
        /// Have the choice of using existing s3 bucket or create a new one
        /// </summary>
        public bool UseExistingS3Bucket { get; set; }

        /// <summary>
        /// If above option is true; provide the name of the s3 bucket to use. This s3 bucket must exist
        /// </summary>
        public string S3BucketName { get; set; }

        /// <summary>
        /// If we are going to create a s3 bucket, provide the region where this storage bucket be created
        /// If not provided; will be created in the same region where the VpcId is located
        /// </summary>
        public string BucketRegion { get; set; }

        /// <summary>
        /// The cannedACL for the transfer of the image file from the onpremises location to
        /// the s3 storage bucket.
        /// </summary>
        public string CannedACL { get; set; }
    }

    /// <summary>
    /// VCenter to AWS Single Instance Migration Job configuration
    /// </summary>
    public class VCenterToAwsMigrationJobConfig : VmMigrationJobConfig, IAwsVmMigrationJobConfig
    {
        /// <summary>
        /// Platform type value of this discovered resource 
        /// This is produced by the discovery operation
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// The network parameters that will be applied to this instance
        /// </summary>
        public AwsNetworkParameters NetworkParameters { get; set; }

        /// <summary>
        /// The storage parameters that will be applied to this instance
        /// </summary>
        public AwsStorageParameters StorageParameters { get; set; }

        /// <summary>
        /// Provide the instance type if known. Example: t2.large
        /// If not provided; we will compute the instance type to use based on the number of CPU and amount
        /// of memory/RAM in this instance
        /// </summary>
        public string InstanceType { get; set; }

        /// <summary>
        /// The Architecture of the image. Make sure the instance type is compatible with this instances architecture
        /// </summary>
        public string Architecture { get; set; }
    }

    /// <summary>
    /// AwsNetworkParameters to be used for AWS migration operation
    /// </summary>
    public class AwsNetworkParameters
    {
        /// <summary>
        /// choose true to use existing vpc; False to create new Vpc
        /// </summary>
        public bool UseExistingVPC { get; set; }

        /// <summary>
        /// choose true to use existing subnet; False to create new subnet
        /// </summary>
        public bool UseExistingSubnet { get; set; }

        /// <summary>
        /// If true; use an existing security group, false to create a new security group
        /// </summary>
        public bool UseExistingSecurityGroup { get; set; }

        /// <summary>
        /// If creating new security group, provide the name of the security group
        /// </summary>
        public string SecurityGroupName { get; set; }

        /// <summary>
        /// If using the existing subnet, provide the subnet-id
        /// </summary>
        public string SubnetId { get; set; }

        /// <summary>
        /// ServiceProvider should configure the desired nametag for the subnet
        /// based on different criteria (ex. AZ)
        /// </summary>
        public string SubnetNameTag { get; set; }

        /// <summary>
        /// If creating a new subnet; for the subnets availability zone
        /// Can be left blank/empty
        /// </summary>
        public string SubnetAvailabilityZone { get; set; }

        /// <summary>
        /// If creating a new subnet; provide the CIDR block within the VPC to use for subnet
        /// Hint; you do not know this; first use the GetRemainingAvailableCIDRBlock operation
        /// to determine what CIDR blocks to which we can those addtional subnets
        /// </summary>
        public string SubnetCIDRBlock { get; set; }

        /// <summary>
        /// The VpcId in AWS where this instance will reside
        /// </summary>
        public string VpcId { get; set; }

        /// <summary>
        /// Provide the list of ports that be exposed in the respective security group;
        /// For inbound; just provide the ports
        /// the respective outbound rules will be automatically inferred
        /// Example: "[{"FromPort":"95", "ToPort":"95"},{"FromPort":"96", "ToPort":"96"}, {"FromPort":"93", "ToPort":"93"}]"];
        /// 
        /// </summary>
        public string InboundPortsJson { get; set; }
    }

    /// <summary>
    /// Spf to AWS Single Instance Migration Job configuration
    /// </summary>
    public class SpfToAwsMigrationJobConfig : SpfVmMigrationJobConfig, IAwsVmMigrationJobConfig
    {
        /// <summary>
        /// The network parameters that will be applied to this instance
        /// </summary>
        public AwsNetworkParameters NetworkParameters { get; set; }

        /// <summary>
        /// Platform type value of this discovered resource 
        /// This is produced by the discovery operation
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// The storage parameters that will be applied to this instance
        /// </summary>
        public AwsStorageParameters StorageParameters { get; set; }

        /// <summary>
        /// Provide the instance type if known. Example: t2.large
        /// If not provided; we will compute the instance type to use based on the number of CPU and amount
        /// of memory/RAM in this instance
        /// </summary>
        public string InstanceType { get; set; }

        /// <summary>
        /// The Architecture of the image. Make sure the instance type is compatible with this instances architecture
        /// </summary>
        public string Architecture { get; set; }
    }

    /// <summary>
    /// Instance to Image and Image to AWS convert/deploy job
    /// </summary>
    public class SpfToAwsMigrationJobInput : AwsMigrationJobInput
    {
        /// <summary>
        /// List of Image configs that needs to be migrated to AWS
        /// </summary>
        public List<SpfToAwsMigrationJobConfig> Configs { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public SpfToAwsMigrationJobInput()
        {
            // Configs starts as an empty list rather than null, so callers can enumerate or add to
            // it without a null check. A deserialized payload that omits the field keeps this
            // empty list. An input with no configs is a valid object that simply carries nothing
            // to migrate, so validation of a non-empty list has to happen elsewhere. Each config
            // carries its own network and storage parameters alongside the StorageParameters
            // inherited from AwsMigrationJobInput, so one job can hold both a job-wide and a
            // per-instance storage setting.
            this.Configs = new List<SpfToAwsMigrationJobConfig>();
        }
    }

    /// <summary>
    /// Instance to Image/AWS convert/deploy job
    /// </summary>
    public class VCenterToAwsMigrationJobInput : AwsMigrationJobInput
    {
        /// <summary>
        /// List of Image configs that needs to be migrated to AWS
        /// </summary>
        public List<VCenterToAwsMigrationJobConfig> Configs { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public VCenterToAwsMigrationJobInput()
        {
            // Same rule as the SPF input: the list is created up front so it is never null after
            // construction, even when the incoming data leaves it out. Replacing it through the
            // public setter can still put null back, so code that reads Configs after assignment
            // from outside cannot rely on this constructor alone. Each
            // VCenterToAwsMigrationJobConfig holds its own Platform, InstanceType and
            // Architecture, which lets instances in the same job differ in size and image type.
            this.Configs = new List<VCenterToAwsMigrationJobConfig>();
        }
    }


}
