/*
 * Polls long-running AWS work, either an import conversion task or a volume attachment. Execute
 * checks TaskName and the matching input key, then builds a state object holding the resource id
 * and type. GetTaskResult queries AWS once: while the work is still in progress it returns a wait
 * result that carries that state. The state comes back as JSON through GetAsyncResult, which
 * restores it and repeats the same check. A completed conversion outputs the volume id under the
 * same "<ProcessedFileName>_VolumeId" key that the attach step reads.
 */
using Amazon.EC2;
using Amazon.EC2.Model;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    public class AwsCheckTaskCompletionOp : AwsEc2VmOperationBase
    {
        /// <summary>
        /// Prefix of the input and output keys, for example "d1.vhd" gives
        /// "d1.vhd_ConversionTaskId" and "d1.vhd_VolumeId".
        /// </summary>
        public string ProcessedFileName { get; set; }
        /// <summary>
        /// Only "ConversionTask" and "AttachVolume" are handled, matched case-sensitively; any
        /// other value ends in an error.
        /// </summary>
        public string TaskName { get; set; }

        public AwsCheckTaskCompletionOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters) { }

        public override OperationResult Execute()
        {
            // This object is the whole poll state: the resource id and type set below are all that
            // later polls get back from it.
            var awsAsyncResult = new AwsEc2VmOperationAsyncResult
            {
                UpdateTime = DateTime.UtcNow,
                JobStatus = "Running"
            };

            switch (TaskName)
            {
                case "ConversionTask":
                    if (InputParameters.ContainsKey($"{ProcessedFileName}_ConversionTaskId"))
                    {
                        string importTaskId = InputParameters[$"{ProcessedFileName}_ConversionTaskId"];

                        awsAsyncResult.ResourceId = importTaskId;
                        awsAsyncResult.ResourceType = TaskName;
                    }
                    else
                    {
                        return OperationResult.GetCompletedWithError($"Input {ProcessedFileName}_ConversionTaskId not found.");
                    }
                    break;
                case "AttachVolume":
                    if (InputParameters.ContainsKey($"{ProcessedFileName}_VolumeId"))
                    {
                        string volumeId = InputParameters[$"{ProcessedFileName}_VolumeId"];

                        awsAsyncResult.ResourceId = volumeId;
                        awsAsyncResult.ResourceType = TaskName;
                    }
                    else
                    {
                        return OperationResult.GetCompletedWithError($"Input {ProcessedFileName}_VolumeId not found.");
                    }
                    break;                
                default:
                    return OperationResult.GetCompletedWithError("Task type not supported.");
            }

            return GetTaskResult(awsAsyncResult);
        }

        /// <summary>
        /// asyncState is the JSON of the state object returned with an earlier wait result.
        /// ProcessedFileName and InputParameters still come from this instance, so they must be set
        /// as they were for Execute.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            var awsAsyncResult = new JsonObject(asyncState).GetObject<AwsEc2VmOperationAsyncResult>();

            return GetTaskResult(awsAsyncResult);
        }

        /// <summary>
        /// Branches on the stored ResourceType rather than TaskName, so it works from restored
        /// state as well as from Execute.
        /// </summary>
        protected OperationResult GetTaskResult(AwsEc2VmOperationAsyncResult awsAsyncResult)
        {
            AwsClient.SetCreds(Connection.AwsAccessKeyId, Connection.AwsSecretAccessKey, Connection.RegionName);

            switch (awsAsyncResult.ResourceType)
            {
                case "ConversionTask":
                    DescribeConversionTasksResponse describeConversionTasksResponse = AwsClient.DescribeConversionTask(awsAsyncResult.ResourceId).Result;
                    // Only the first task in the response is examined; a null response or list is
                    // treated as task not found.
                    var conversionTask = describeConversionTasksResponse?.ConversionTasks?.FirstOrDefault();

                    if (conversionTask != null)
                    {
                        // Active means still converting, so the same state is returned to be
                        // polled again.
                        if (conversionTask.State == ConversionTaskState.Active)
                        {
                            return OperationResult.GetWaitForAsyc("Active", awsAsyncResult);
                        }
                        else if (conversionTask.State == ConversionTaskState.Completed)
                        {
                            var result = new JsonParameters();
                            // Takes the volume id from ImportVolume when present; otherwise it
                            // uses the first volume of ImportInstance.
                            result.Add($"{ProcessedFileName}_VolumeId", conversionTask.ImportVolume != null ? conversionTask.ImportVolume.Volume.Id : conversionTask?.ImportInstance?.Volumes?.FirstOrDefault()?.Volume.Id);

                            return OperationResult.GetSuccessWithResult($"Import and conversion completed successfully.", result);
                        }
                        else
                        {
                            // Any other state, such as Cancelled, ends with an error carrying the
                            // poll state as JSON.
                            return OperationResult.GetCompletedWithError($"Conversion has got error.", null, new JsonObject(awsAsyncResult).ToString());
                        }
                    }
                    else
                    {
                        return OperationResult.GetCompletedWithError($"Conversion task not found.", null, new JsonObject(awsAsyncResult).ToString());
                    }
                case "AttachVolume":
                    string instanceId = string.Empty;

                    // The instance id is read from the inputs on every poll, not from the stored
                    // state.
                    if (InputParameters.ContainsKey("InstanceId"))
                    {
                        instanceId = InputParameters["InstanceId"];
                    }
                    else
                    {
                        return OperationResult.GetCompletedWithError("Input InstanceId not found.");
                    }

                    DescribeVolumesResponse describeVolumesResponse = AwsClient.GetVolumeInfo(awsAsyncResult.ResourceId).Result;
                    var volume = describeVolumesResponse?.Volumes?.FirstOrDefault();

                    if (volume != null)
                    {
                        // Only the attachment to this instance counts; if there is none, the null
                        // state falls through to the error branch.
                        var volumeAttachment = volume.Attachments?.FirstOrDefault(attachment => attachment.InstanceId == instanceId);

                        if (volumeAttachment?.State == VolumeAttachmentState.Attaching)
                        {
                            return OperationResult.GetWaitForAsyc("Attaching", awsAsyncResult);
                        }
                        else if (volumeAttachment?.State == VolumeAttachmentState.Attached)
                        {
                            return OperationResult.GetSuccessWithResult($"Volume({awsAsyncResult.ResourceId}) attached to instance({instanceId}).");
                        }
                        else
                        {
                            return OperationResult.GetCompletedWithError($"Attach Volume has got error.", null, new JsonObject(awsAsyncResult).ToString());
                        }
                    }
                    else
                    {
                        return OperationResult.GetCompletedWithError($"Volume not found.", null, new JsonObject(awsAsyncResult).ToString());
                    }

                default:
                    return OperationResult.GetCompletedWithError("Task type not supported.");
            }
        }
    }
}
