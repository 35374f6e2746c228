/*
 * Creates an EC2 security group in the operation's VPC, or in the connection's VPC when none is
 * given. Success is judged by whether the returned group name equals the requested one, and
 * exceptions become error results.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    public class CreateAwsSecurityGroupOp : AwsEc2VmOperationBase
    {
        public string GroupName { get; set; }
        public string VpcId { get; set; }

        public CreateAwsSecurityGroupOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters) { }

        public override OperationResult Execute()
        {
            try {
                AwsClient.SetCreds(Connection.AwsAccessKeyId, Connection.AwsSecretAccessKey, Connection.RegionName);

                // A null or empty VpcId falls back to the connection's VPC.
                var vpcId = string.IsNullOrEmpty(VpcId) ? Connection.VpcId : VpcId;
                var result = AwsClient.CreateSecurityGroup(GroupName, vpcId);

                // A null result or a different returned name counts as failure when GroupName is
                // set.
                if (result?.GroupName == GroupName)
                {
                    return OperationResult.GetSuccessWithResult($"Security Group({GroupName}) created successfully.");
                }
                else
                {
                    return OperationResult.GetCompletedWithError($"Security Group({GroupName}) creation failed.");
                }
            } catch (Exception ex) {
                // The message includes the full exception text.
                return OperationResult.GetCompletedWithError($"Security Group({GroupName}) creation failed. Ex: '{ex}'.");
            }
        }
    }
}
