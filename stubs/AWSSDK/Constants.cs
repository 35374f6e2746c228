// Stands in for the AWS SDK v3's constant classes of EC2 and S3 (instance types, states, regions, ACLs).
using Amazon.Runtime;

namespace Amazon.EC2
{
    /// <summary>
    /// Only some of the SDK's instance types are listed in this stub; any other type name can still
    /// be passed in through the string conversion below.
    /// </summary>
    public class InstanceType : ConstantClass
    {
        public static readonly InstanceType C1Medium = new InstanceType("c1.medium");
        public static readonly InstanceType C1Xlarge = new InstanceType("c1.xlarge");
        public static readonly InstanceType C32xlarge = new InstanceType("c3.2xlarge");
        public static readonly InstanceType C34xlarge = new InstanceType("c3.4xlarge");
        public static readonly InstanceType C38xlarge = new InstanceType("c3.8xlarge");
        public static readonly InstanceType C3Large = new InstanceType("c3.large");
        public static readonly InstanceType C3Xlarge = new InstanceType("c3.xlarge");
        public static readonly InstanceType C42xlarge = new InstanceType("c4.2xlarge");
        public static readonly InstanceType C44xlarge = new InstanceType("c4.4xlarge");
        public static readonly InstanceType C48xlarge = new InstanceType("c4.8xlarge");
        public static readonly InstanceType C4Large = new InstanceType("c4.large");
        public static readonly InstanceType C4Xlarge = new InstanceType("c4.xlarge");
        public static readonly InstanceType Cc14xlarge = new InstanceType("cc1.4xlarge");
        public static readonly InstanceType Cc28xlarge = new InstanceType("cc2.8xlarge");
        public static readonly InstanceType Cg14xlarge = new InstanceType("cg1.4xlarge");
        public static readonly InstanceType Cr18xlarge = new InstanceType("cr1.8xlarge");
        public static readonly InstanceType D22xlarge = new InstanceType("d2.2xlarge");
        public static readonly InstanceType D24xlarge = new InstanceType("d2.4xlarge");
        public static readonly InstanceType D28xlarge = new InstanceType("d2.8xlarge");
        public static readonly InstanceType D2Xlarge = new InstanceType("d2.xlarge");
        public static readonly InstanceType G22xlarge = new InstanceType("g2.2xlarge");
        public static readonly InstanceType G28xlarge = new InstanceType("g2.8xlarge");
        public static readonly InstanceType Hi14xlarge = new InstanceType("hi1.4xlarge");
        public static readonly InstanceType Hs18xlarge = new InstanceType("hs1.8xlarge");
        public static readonly InstanceType I22xlarge = new InstanceType("i2.2xlarge");
        public static readonly InstanceType I24xlarge = new InstanceType("i2.4xlarge");
        public static readonly InstanceType I28xlarge = new InstanceType("i2.8xlarge");
        public static readonly InstanceType I2Xlarge = new InstanceType("i2.xlarge");
        public static readonly InstanceType M1Large = new InstanceType("m1.large");
        public static readonly InstanceType M1Medium = new InstanceType("m1.medium");
        public static readonly InstanceType M1Small = new InstanceType("m1.small");
        public static readonly InstanceType M1Xlarge = new InstanceType("m1.xlarge");
        public static readonly InstanceType M22xlarge = new InstanceType("m2.2xlarge");
        public static readonly InstanceType M24xlarge = new InstanceType("m2.4xlarge");
        public static readonly InstanceType M2Xlarge = new InstanceType("m2.xlarge");
        public static readonly InstanceType M32xlarge = new InstanceType("m3.2xlarge");
        public static readonly InstanceType M3Large = new InstanceType("m3.large");
        public static readonly InstanceType M3Medium = new InstanceType("m3.medium");
        public static readonly InstanceType M3Xlarge = new InstanceType("m3.xlarge");
        public static readonly InstanceType M410xlarge = new InstanceType("m4.10xlarge");
        public static readonly InstanceType M42xlarge = new InstanceType("m4.2xlarge");
        public static readonly InstanceType M44xlarge = new InstanceType("m4.4xlarge");
        public static readonly InstanceType M4Large = new InstanceType("m4.large");
        public static readonly InstanceType M4Xlarge = new InstanceType("m4.xlarge");
        public static readonly InstanceType R32xlarge = new InstanceType("r3.2xlarge");
        public static readonly InstanceType R34xlarge = new InstanceType("r3.4xlarge");
        public static readonly InstanceType R38xlarge = new InstanceType("r3.8xlarge");
        public static readonly InstanceType R3Large = new InstanceType("r3.large");
        public static readonly InstanceType R3Xlarge = new InstanceType("r3.xlarge");
        public static readonly InstanceType T1Micro = new InstanceType("t1.micro");
        public static readonly InstanceType T2Large = new InstanceType("t2.large");
        public static readonly InstanceType T2Medium = new InstanceType("t2.medium");
        public static readonly InstanceType T2Micro = new InstanceType("t2.micro");
        public static readonly InstanceType T2Nano = new InstanceType("t2.nano");
        public static readonly InstanceType T2Small = new InstanceType("t2.small");
        public static readonly InstanceType X116xlarge = new InstanceType("x1.16xlarge");
        public InstanceType(string value) : base(value) { }
        /// <summary>
        /// Here, as in each class of this stub, turning a string into a constant always builds a
        /// new instance. The SDK instead goes through FindValue, which hands back the existing
        /// static field whose value matches, so code that compares these objects by reference can
        /// behave differently here than against the real SDK.
        /// </summary>
        public static implicit operator InstanceType(string value) => value == null ? null : new InstanceType(value);
    }

    public class ArchitectureValues : ConstantClass
    {
        public static readonly ArchitectureValues I386 = new ArchitectureValues("i386");
        public static readonly ArchitectureValues X86_64 = new ArchitectureValues("x86_64");
        public ArchitectureValues(string value) : base(value) { }
        public static implicit operator ArchitectureValues(string value) => value == null ? null : new ArchitectureValues(value);
    }

    public class InstanceStateName : ConstantClass
    {
        public static readonly InstanceStateName Pending = new InstanceStateName("pending");
        public static readonly InstanceStateName Running = new InstanceStateName("running");
        public static readonly InstanceStateName ShuttingDown = new InstanceStateName("shutting-down");
        public static readonly InstanceStateName Stopping = new InstanceStateName("stopping");
        public static readonly InstanceStateName Stopped = new InstanceStateName("stopped");
        public static readonly InstanceStateName Terminated = new InstanceStateName("terminated");
        public InstanceStateName(string value) : base(value) { }
        public static implicit operator InstanceStateName(string value) => value == null ? null : new InstanceStateName(value);
    }

    public class ConversionTaskState : ConstantClass
    {
        public static readonly ConversionTaskState Active = new ConversionTaskState("active");
        public static readonly ConversionTaskState Cancelling = new ConversionTaskState("cancelling");
        public static readonly ConversionTaskState Cancelled = new ConversionTaskState("cancelled");
        public static readonly ConversionTaskState Completed = new ConversionTaskState("completed");
        public ConversionTaskState(string value) : base(value) { }
        public static implicit operator ConversionTaskState(string value) => value == null ? null : new ConversionTaskState(value);
    }

    public class VolumeAttachmentState : ConstantClass
    {
        public static readonly VolumeAttachmentState Attaching = new VolumeAttachmentState("attaching");
        public static readonly VolumeAttachmentState Attached = new VolumeAttachmentState("attached");
        public static readonly VolumeAttachmentState Detaching = new VolumeAttachmentState("detaching");
        public static readonly VolumeAttachmentState Detached = new VolumeAttachmentState("detached");
        public VolumeAttachmentState(string value) : base(value) { }
        public static implicit operator VolumeAttachmentState(string value) => value == null ? null : new VolumeAttachmentState(value);
    }

    public class VolumeState : ConstantClass
    {
        public static readonly VolumeState Creating = new VolumeState("creating");
        public static readonly VolumeState Available = new VolumeState("available");
        public static readonly VolumeState InUse = new VolumeState("in-use");
        public static readonly VolumeState Deleted = new VolumeState("deleted");
        public VolumeState(string value) : base(value) { }
        public static implicit operator VolumeState(string value) => value == null ? null : new VolumeState(value);
    }

    public class VolumeType : ConstantClass
    {
        public static readonly VolumeType Standard = new VolumeType("standard");
        public static readonly VolumeType Gp2 = new VolumeType("gp2");
        public VolumeType(string value) : base(value) { }
        public static implicit operator VolumeType(string value) => value == null ? null : new VolumeType(value);
    }
}

namespace Amazon.S3
{
    public class S3Region : ConstantClass
    {
        public static readonly S3Region APN1 = new S3Region("ap-northeast-1");
        public static readonly S3Region APN2 = new S3Region("ap-northeast-2");
        public static readonly S3Region APN3 = new S3Region("ap-northeast-3");
        public static readonly S3Region APS1 = new S3Region("ap-southeast-1");
        public static readonly S3Region APS2 = new S3Region("ap-southeast-2");
        public static readonly S3Region APS3 = new S3Region("ap-south-1");
        public static readonly S3Region CAN1 = new S3Region("ca-central-1");
        public static readonly S3Region CN = new S3Region("cn-north-1");
        public static readonly S3Region CN1 = new S3Region("cn-north-1");
        public static readonly S3Region CNW1 = new S3Region("cn-northwest-1");
        public static readonly S3Region EU = new S3Region("EU");
        public static readonly S3Region EUC1 = new S3Region("eu-central-1");
        public static readonly S3Region EUN1 = new S3Region("eu-north-1");
        public static readonly S3Region EUW1 = new S3Region("eu-west-1");
        public static readonly S3Region EUW2 = new S3Region("eu-west-2");
        public static readonly S3Region EUW3 = new S3Region("eu-west-3");
        public static readonly S3Region GOV = new S3Region("us-gov-west-1");
        public static readonly S3Region GOVE1 = new S3Region("us-gov-east-1");
        public static readonly S3Region GOVW1 = new S3Region("us-gov-west-1");
        public static readonly S3Region SAE1 = new S3Region("sa-east-1");
        public static readonly S3Region SFO = new S3Region("us-west-1");
        public static readonly S3Region US = new S3Region("");
        public static readonly S3Region USE2 = new S3Region("us-east-2");
        public static readonly S3Region USW1 = new S3Region("us-west-1");
        public static readonly S3Region USW2 = new S3Region("us-west-2");
        public S3Region(string value) : base(value) { }
        public static implicit operator S3Region(string value) => value == null ? null : new S3Region(value);
    }

    public class S3CannedACL : ConstantClass
    {
        public static readonly S3CannedACL AuthenticatedRead = new S3CannedACL("authenticated-read");
        public static readonly S3CannedACL AWSExecRead = new S3CannedACL("aws-exec-read");
        public static readonly S3CannedACL BucketOwnerFullControl = new S3CannedACL("bucket-owner-full-control");
        public static readonly S3CannedACL BucketOwnerRead = new S3CannedACL("bucket-owner-read");
        public static readonly S3CannedACL LogDeliveryWrite = new S3CannedACL("log-delivery-write");
        public static readonly S3CannedACL NoACL = new S3CannedACL("NoACL");
        public static readonly S3CannedACL Private = new S3CannedACL("private");
        public static readonly S3CannedACL PublicRead = new S3CannedACL("public-read");
        public static readonly S3CannedACL PublicReadWrite = new S3CannedACL("public-read-write");
        public S3CannedACL(string value) : base(value) { }
        public static implicit operator S3CannedACL(string value) => value == null ? null : new S3CannedACL(value);
    }
}
