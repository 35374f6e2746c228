/*
 * Uploads a local disk image to an S3 bucket and starts an EC2 import with the SDK's
 * DiskImageImporter. An OS disk is imported as an instance with a launch configuration, and a data
 * disk as a standalone volume. Both use the availability zone of the resolved subnet. The
 * conversion task id is output under "<ProcessedFileName>_ConversionTaskId", the key the
 * task-completion check reads, and any exception becomes an error result.
 */
using Amazon.EC2.Import;
using Amazon.EC2.Model;
using Amazon.Runtime;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    public class AwsImportVmDisksOp : AwsEc2VmOperationBase
    {
        public string S3BucketName { get; set; }
        public string InstanceType { get; set; }
        public string Architecture { get; set; }
        public string Platform { get; set; }
        /// <summary>
        /// Directory of the image; the file path is this combined with ProcessedFileName.
        /// </summary>
        public string DiskFilepath { get; set; }
        public string ProcessedFileName { get; set; }
        public bool IsOsDisk { get; set; }
        public string SubnetId { get; set; }
        public string Description { get; set; }
        public string KeyPrefix { get; set; }
        /// <summary>
        /// Passed to the launch configuration, so it applies only to OS disk imports.
        /// </summary>
        public List<string> SecurityGroupNames { get; set; }

        public AwsImportVmDisksOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters) { }

        public override OperationResult Execute()
        {
            try
            {
                AwsClient.SetCreds(Connection.AwsAccessKeyId, Connection.AwsSecretAccessKey, Connection.RegionName);

                DiskImageImporter diskImageImporter = new DiskImageImporter(new BasicAWSCredentials(Connection.AwsAccessKeyId, Connection.AwsSecretAccessKey), AwsClient.GetRegionEndPoint(Connection.RegionName), S3BucketName);
                // Updated by the progress callbacks, with a null percentage recorded as 0; it is
                // not part of the output.
                int importCompletePercentage = 0;
                // On an upload error, the importer removes what it had already uploaded to the
                // bucket.
                diskImageImporter.RollbackOnUploadError = true;

                // A null or empty SubnetId falls back to the connection's subnet.
                var subnetId = string.IsNullOrEmpty(SubnetId) ? Connection.SubnetId : SubnetId;
                // The subnet is looked up for its availability zone, which both import paths
                // require.
                Subnet subnet = AwsClient.GetSubnet(subnetId)?.Subnets?.FirstOrDefault();
                if (subnet == null)
                {
                    return OperationResult.GetCompletedWithError($"Import VHD({ProcessedFileName}) failed. Subnet not found for the connection.");
                }

                ConversionTask importedTask = null;
                if (IsOsDisk)
                {
                    var launchConfig = new ImportLaunchConfiguration
                    {
                        InstanceType = InstanceType,
                        Architecture = Architecture,
                        Platform = Platform,
                        Description = Description,
                        AvailabilityZone = subnet.AvailabilityZone,
                        SubnetId = subnetId,
                        SecurityGroupNames = SecurityGroupNames
                    };

                    importedTask = diskImageImporter.ImportInstance(Path.Combine(DiskFilepath, ProcessedFileName), null, null, KeyPrefix, launchConfig, (message, percentageComplete) =>
                    {
                        importCompletePercentage = percentageComplete ?? 0;
                    }).ConversionTask;
                }
                else
                {
                    importedTask = diskImageImporter.ImportVolume(Path.Combine(DiskFilepath, ProcessedFileName), null, null, KeyPrefix, subnet.AvailabilityZone, Description, (message, percentageComplete) =>
                    {
                        importCompletePercentage = percentageComplete ?? 0;
                    }).ConversionTask;
                }

                // A null conversion task is reported as a failed import.
                if (importedTask == null)
                {
                    return OperationResult.GetCompletedWithError($"Import VHD({ProcessedFileName}) failed.");
                }

                var output = new JsonParameters();
                output.Add($"{ProcessedFileName}_ConversionTaskId", importedTask.ConversionTaskId);
                output.Add("ExpirationTime", importedTask.ExpirationTime);
                // An OS disk also outputs InstanceId, the key the attach and check steps read; a
                // data disk outputs BytesConverted instead.
                if (IsOsDisk)
                {
                    output.Add("InstanceId", importedTask.ImportInstance.InstanceId);
                    output.Add("State", importedTask.State);
                }
                else
                {
                    output.Add("BytesConverted", importedTask.ImportVolume.BytesConverted);
                }                


                return OperationResult.GetSuccessWithResult($"Import VHD({ProcessedFileName}) completed successfully.", output);
            }
            catch(Exception ex)
            {
                return OperationResult.GetCompletedWithError($"Error importing vhd('{ProcessedFileName}'). Ex: '{ex}'.");
            }
        }
    }
}
