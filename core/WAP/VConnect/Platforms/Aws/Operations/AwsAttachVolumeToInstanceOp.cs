/*
 * Attaches an EC2 volume to an instance. The instance id comes from the InstanceId input and the
 * volume id from the "<ProcessedFileName>_VolumeId" input. The attach call's reported attachment
 * state is then mapped to success or error, and Attaching already counts as success.
 */
using Amazon.EC2;
using Amazon.EC2.Model;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Runtime;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    public class AwsAttachVolumeToInstanceOp : AwsEc2VmOperationBase
    {
        /// <summary>
        /// Prefix for the volume id input key, so "disk1.vhd" makes the key "disk1.vhd_VolumeId".
        /// </summary>
        public string ProcessedFileName { get; set; }

        public AwsAttachVolumeToInstanceOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters) { }

        public override OperationResult Execute()
        {
            string instanceId = string.Empty;

            // Credentials and region are set on the client, which also loads the connection,
            // before any input is checked.
            AwsClient.SetCreds(Connection.AwsAccessKeyId, Connection.AwsSecretAccessKey, Connection.RegionName);

            if (InputParameters.ContainsKey("InstanceId"))
            {
                instanceId = InputParameters["InstanceId"];
            }
            else
            {
                return OperationResult.GetCompletedWithError("Input InstanceId not found.");
            }

            if (InputParameters.ContainsKey($"{ProcessedFileName}_VolumeId"))
            {
                string volumeId = InputParameters[$"{ProcessedFileName}_VolumeId"];

                // Blocks on the async attach call until its response is available.
                AttachVolumeResponse attachVolumeResponse = AwsClient.AttachVolume(volumeId, instanceId).Result;

                // Only Attaching and Attached succeed; any other returned state, such as
                // Detaching, is reported as a failed attach.
                if (attachVolumeResponse.Attachment.State == VolumeAttachmentState.Attaching)
                {
                    return OperationResult.GetSuccess($"Attaching Volume({volumeId}) to Instance({instanceId}).");
                }
                else if (attachVolumeResponse.Attachment.State == VolumeAttachmentState.Attached) 
                {
                    return OperationResult.GetSuccess($"Volume({volumeId}) attached successfully to Instance({instanceId}).");
                }
                else
                {
                    return OperationResult.GetCompletedWithError($"Attaching Volume({volumeId}) failed.");
                }
            }
            else
            {
                return OperationResult.GetCompletedWithError($"Input {ProcessedFileName}_VolumeId not found.");
            }
        }
    }
}
