/*
 * Creates an S3 bucket with the given region and canned ACL. A bucket that already exists is
 * reported as an error, not as success, and exceptions become error results.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    public class CreateAwsS3BucketOp : AwsEc2VmOperationBase
    {
        public string S3BucketName { get; set; }
        public string BucketRegion { get; set; }
        public string CannedACL { get; set; }

        public CreateAwsS3BucketOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters) { }

        public override OperationResult Execute()
        {
            try {
                AwsClient.SetCreds(Connection.AwsAccessKeyId, Connection.AwsSecretAccessKey, Connection.RegionName);

                // The existence check runs first, so the create call is only made for a name that
                // was not found.
                if (AwsClient.DoesS3BucketExistAsync(S3BucketName).Result)
                {
                    return OperationResult.GetCompletedWithError($"Bucket({S3BucketName}) already exists.");
                }

                // The client reports creation as a boolean; false is a failure even when nothing
                // was thrown.
                if (AwsClient.CreateS3BucketAsync(S3BucketName, BucketRegion, CannedACL).Result)
                {
                    return OperationResult.GetSuccessWithResult($"Bucket({S3BucketName}) created successfully.");
                }
                else
                {
                    return OperationResult.GetCompletedWithError($"Bucket({S3BucketName}) creation failed.");
                }
            } catch (Exception ex) {
                // The message includes the full exception text.
                return OperationResult.GetCompletedWithError($"Bucket({S3BucketName}) creation failed. Ex: '{ex}'.");
            }
        }
    }
}
