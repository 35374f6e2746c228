/*
 * Holds the string settings for creating a VM from a template, such as name, subscription, image,
 * network, instance type and key pair, with no defaults or validation.
 */
namespace SelbeLix.WAP.VConnect.Platforms.Aws
{
    public class AwsEc2CreateVmFromTemplateInput
    {
        public string VmName { get; set; }
        public string SubscriptionId { get; set; }
        public string AmiId { get; set; }
        public string VpcId { get; set; }

        public string InstanceType { get; set; }

        public string SubnetId { get; set; }

        public string SecurityGroupId { get; set; }

        public string KeyPairName { get; set; }
    }
}
