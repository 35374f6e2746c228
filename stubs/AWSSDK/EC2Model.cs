// Stands in for the AWS SDK v3 EC2 model classes (Amazon.EC2.Model): requests, responses and resources,
// only the members the project uses. Lists start empty, as in the v3 SDK.
using System;
using System.Collections.Generic;
using Amazon.Runtime;

namespace Amazon.EC2.Model
{
    public class Filter { public string Name { get; set; } public List<string> Values { get; set; } = new List<string>(); }
    public class Tag { public Tag() { } public Tag(string key, string value) { Key = key; Value = value; } public string Key { get; set; } public string Value { get; set; } }

    public class InstanceState
    {
        public InstanceStateName Name { get; set; }
        public int Code { get; set; }
        internal static InstanceState Of(InstanceStateName name)
        {
            var codes = new Dictionary<string, int> { { "pending", 0 }, { "running", 16 }, { "shutting-down", 32 }, { "terminated", 48 }, { "stopping", 64 }, { "stopped", 80 } };
            return new InstanceState { Name = name, Code = codes[name.Value] };
        }
    }

    public class InstanceStateChange { public string InstanceId { get; set; } public InstanceState CurrentState { get; set; } public InstanceState PreviousState { get; set; } }
    public class GroupIdentifier { public string GroupId { get; set; } public string GroupName { get; set; } }
    public class Placement { public string AvailabilityZone { get; set; } }

    public class Instance
    {
        public string InstanceId { get; set; }
        public string ImageId { get; set; }
        public InstanceType InstanceType { get; set; }
        public string KeyName { get; set; }
        public string SubnetId { get; set; }
        public string VpcId { get; set; }
        public string PrivateIpAddress { get; set; }
        public string PublicIpAddress { get; set; }
        public string PrivateDnsName { get; set; }
        public string PublicDnsName { get; set; }
        public string Platform { get; set; }
        public ArchitectureValues Architecture { get; set; }
        public DateTime LaunchTime { get; set; }
        public InstanceState State { get; set; }
        public Placement Placement { get; set; }
        public List<GroupIdentifier> SecurityGroups { get; set; } = new List<GroupIdentifier>();
        public List<Tag> Tags { get; set; } = new List<Tag>();
        public List<InstanceBlockDeviceMapping> BlockDeviceMappings { get; set; } = new List<InstanceBlockDeviceMapping>();
    }

    public class EbsInstanceBlockDevice { public string VolumeId { get; set; } }
    public class InstanceBlockDeviceMapping { public string DeviceName { get; set; } public EbsInstanceBlockDevice Ebs { get; set; } }

    public class Reservation { public string ReservationId { get; set; } public string OwnerId { get; set; } public List<Instance> Instances { get; set; } = new List<Instance>(); }
    public class KeyPair { public string KeyName { get; set; } public string KeyFingerprint { get; set; } public string KeyMaterial { get; set; } }
    public class UserIdGroupPair { public string GroupId { get; set; } public string VpcId { get; set; } public string UserId { get; set; } }

    public class IpPermission
    {
        public string IpProtocol { get; set; }
        public int FromPort { get; set; }
        public int ToPort { get; set; }
        public List<string> IpRanges { get; set; } = new List<string>();
        public List<UserIdGroupPair> UserIdGroupPairs { get; set; } = new List<UserIdGroupPair>();
    }

    public class SecurityGroup
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public string VpcId { get; set; }
        public List<IpPermission> IpPermissions { get; set; } = new List<IpPermission>();
    }

    public class Subnet { public string SubnetId { get; set; } public string VpcId { get; set; } public string AvailabilityZone { get; set; } public string CidrBlock { get; set; } }
    public class Vpc { public string VpcId { get; set; } public string CidrBlock { get; set; } }
    public class Image { public string ImageId { get; set; } public string Name { get; set; } public string Description { get; set; } public string Platform { get; set; } public ArchitectureValues Architecture { get; set; } }
    public class AvailabilityZone { public string ZoneName { get; set; } public string RegionName { get; set; } public string State { get; set; } }

    public class VolumeAttachment
    {
        public string VolumeId { get; set; }
        public string InstanceId { get; set; }
        public string Device { get; set; }
        public VolumeAttachmentState State { get; set; }
        public DateTime AttachTime { get; set; }
    }

    public class Volume
    {
        public string VolumeId { get; set; }
        public int Size { get; set; }
        public VolumeType VolumeType { get; set; }
        public VolumeState State { get; set; }
        public string AvailabilityZone { get; set; }
        public DateTime CreateTime { get; set; }
        public List<VolumeAttachment> Attachments { get; set; } = new List<VolumeAttachment>();
    }

    public class DiskImageVolumeDescription { public string Id { get; set; } public long Size { get; set; } }
    public class ImportInstanceVolumeDetailItem { public long BytesConverted { get; set; } public string AvailabilityZone { get; set; } public DiskImageVolumeDescription Volume { get; set; } public string Status { get; set; } }
    public class ImportInstanceTaskDetails { public string InstanceId { get; set; } public string Platform { get; set; } public string Description { get; set; } public List<ImportInstanceVolumeDetailItem> Volumes { get; set; } = new List<ImportInstanceVolumeDetailItem>(); }
    public class ImportVolumeTaskDetails { public long BytesConverted { get; set; } public string AvailabilityZone { get; set; } public string Description { get; set; } public DiskImageVolumeDescription Volume { get; set; } }

    public class ConversionTask
    {
        public string ConversionTaskId { get; set; }
        public string ExpirationTime { get; set; }
        public ConversionTaskState State { get; set; }
        public string StatusMessage { get; set; }
        public ImportInstanceTaskDetails ImportInstance { get; set; }
        public ImportVolumeTaskDetails ImportVolume { get; set; }
        public List<Tag> Tags { get; set; } = new List<Tag>();
    }

    public class InstanceNetworkInterfaceSpecification
    {
        public int DeviceIndex { get; set; }
        public string SubnetId { get; set; }
        public List<string> Groups { get; set; } = new List<string>();
        public bool AssociatePublicIpAddress { get; set; }
    }

    public class DescribeInstancesRequest : AmazonWebServiceRequest { public List<string> InstanceIds { get; set; } = new List<string>(); public List<Filter> Filters { get; set; } = new List<Filter>(); }
    public class DescribeInstancesResponse : AmazonWebServiceResponse { public List<Reservation> Reservations { get; set; } = new List<Reservation>(); }

    public class RunInstancesRequest : AmazonWebServiceRequest
    {
        public string ImageId { get; set; }
        public InstanceType InstanceType { get; set; }
        public int MinCount { get; set; }
        public int MaxCount { get; set; }
        public string KeyName { get; set; }
        public List<string> SecurityGroupIds { get; set; } = new List<string>();
        public List<InstanceNetworkInterfaceSpecification> NetworkInterfaces { get; set; } = new List<InstanceNetworkInterfaceSpecification>();
    }
    public class RunInstancesResponse : AmazonWebServiceResponse { public Reservation Reservation { get; set; } }

    public class StartInstancesRequest : AmazonWebServiceRequest { public List<string> InstanceIds { get; set; } = new List<string>(); }
    public class StartInstancesResponse : AmazonWebServiceResponse { public List<InstanceStateChange> StartingInstances { get; set; } = new List<InstanceStateChange>(); }
    public class StopInstancesRequest : AmazonWebServiceRequest { public List<string> InstanceIds { get; set; } = new List<string>(); }
    public class StopInstancesResponse : AmazonWebServiceResponse { public List<InstanceStateChange> StoppingInstances { get; set; } = new List<InstanceStateChange>(); }
    public class RebootInstancesRequest : AmazonWebServiceRequest { public List<string> InstanceIds { get; set; } = new List<string>(); }
    public class RebootInstancesResponse : AmazonWebServiceResponse { }
    public class TerminateInstancesRequest : AmazonWebServiceRequest { public List<string> InstanceIds { get; set; } = new List<string>(); }
    public class TerminateInstancesResponse : AmazonWebServiceResponse { public List<InstanceStateChange> TerminatingInstances { get; set; } = new List<InstanceStateChange>(); }
    public class ModifyInstanceAttributeRequest : AmazonWebServiceRequest { public string InstanceId { get; set; } public InstanceType InstanceType { get; set; } }
    public class ModifyInstanceAttributeResponse : AmazonWebServiceResponse { }
    public class CreateTagsRequest : AmazonWebServiceRequest { public List<string> Resources { get; set; } = new List<string>(); public List<Tag> Tags { get; set; } = new List<Tag>(); }
    public class CreateTagsResponse : AmazonWebServiceResponse { }
    public class CreateKeyPairRequest : AmazonWebServiceRequest { public string KeyName { get; set; } }
    public class CreateKeyPairResponse : AmazonWebServiceResponse { public KeyPair KeyPair { get; set; } }
    public class DescribeSecurityGroupsRequest : AmazonWebServiceRequest { public List<string> GroupIds { get; set; } = new List<string>(); public List<Filter> Filters { get; set; } = new List<Filter>(); }
    public class DescribeSecurityGroupsResponse : AmazonWebServiceResponse { public List<SecurityGroup> SecurityGroups { get; set; } = new List<SecurityGroup>(); }
    public class CreateSecurityGroupRequest : AmazonWebServiceRequest { public string GroupName { get; set; } public string Description { get; set; } public string VpcId { get; set; } }
    public class CreateSecurityGroupResponse : AmazonWebServiceResponse { public string GroupId { get; set; } }
    public class AuthorizeSecurityGroupIngressRequest : AmazonWebServiceRequest { public string GroupId { get; set; } public List<IpPermission> IpPermissions { get; set; } = new List<IpPermission>(); }
    public class AuthorizeSecurityGroupIngressResponse : AmazonWebServiceResponse { }
    public class DescribeSubnetsRequest : AmazonWebServiceRequest { public List<string> SubnetIds { get; set; } = new List<string>(); }
    public class DescribeSubnetsResponse : AmazonWebServiceResponse { public List<Subnet> Subnets { get; set; } = new List<Subnet>(); }
    public class DescribeVpcsRequest : AmazonWebServiceRequest { public List<string> VpcIds { get; set; } = new List<string>(); }
    public class DescribeVpcsResponse : AmazonWebServiceResponse { public List<Vpc> Vpcs { get; set; } = new List<Vpc>(); }
    public class DescribeImagesRequest : AmazonWebServiceRequest { public List<string> ImageIds { get; set; } = new List<string>(); }
    public class DescribeImagesResponse : AmazonWebServiceResponse { public List<Image> Images { get; set; } = new List<Image>(); }
    public class DescribeAvailabilityZonesResponse : AmazonWebServiceResponse { public List<AvailabilityZone> AvailabilityZones { get; set; } = new List<AvailabilityZone>(); }
    public class GetPasswordDataRequest : AmazonWebServiceRequest { public string InstanceId { get; set; } }

    public class GetPasswordDataResponse : AmazonWebServiceResponse
    {
        public string InstanceId { get; set; }
        public string PasswordData { get; set; }

        /// <summary>Decrypts the password data with the key pair's private key (RSA, PKCS#1 v1.5).</summary>
        public string GetDecryptedPassword(string rsaPrivateKey)
        {
            // The key is read as a .NET RSA XML string, the form this stub's CreateKeyPair returns
            // as KeyMaterial, whereas the SDK reads a PEM-encoded private key.
            using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
            {
                rsa.FromXmlString(rsaPrivateKey);
                return System.Text.Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(PasswordData), false));
            }
        }
    }

    public class DescribeVolumesRequest : AmazonWebServiceRequest { public List<string> VolumeIds { get; set; } = new List<string>(); }
    public class DescribeVolumesResponse : AmazonWebServiceResponse { public List<Volume> Volumes { get; set; } = new List<Volume>(); }
    public class AttachVolumeRequest : AmazonWebServiceRequest { public string VolumeId { get; set; } public string InstanceId { get; set; } public string Device { get; set; } }
    public class AttachVolumeResponse : AmazonWebServiceResponse { public VolumeAttachment Attachment { get; set; } }
    public class DescribeConversionTasksRequest : AmazonWebServiceRequest { public List<string> ConversionTaskIds { get; set; } = new List<string>(); }
    public class DescribeConversionTasksResponse : AmazonWebServiceResponse { public List<ConversionTask> ConversionTasks { get; set; } = new List<ConversionTask>(); }
}
