/*
 * Uploads a local folder recursively into an Azure blob container with the storage data movement
 * library, keeping resumable checkpoints. It resolves a storage key through Arm, builds the
 * account and container target, and restores a checkpoint from the inputs when one is present. It
 * then wires progress events that record per-file outcomes into the shared result and waits for
 * the transfer. Any failed or skipped file, or any exception, ends in an error result that carries
 * the last checkpoint so a later run can pass it back.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;

using Microsoft.Azure.Management.Storage.Models;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.DataMovement;

using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class UploadDirectoryToAzureBlobDirectoryOp : AzureOperationBase
    {
        /// <summary>
        /// The key is combined with the container name; for example, container "assets" gives the
        /// input and output key "assets_AzureBlobUploadCheckpoint".
        /// </summary>
        public static string AzureBlobUploadCheckpointParamKey
        {
            get
            {
                return "AzureBlobUploadCheckpoint";
            }
        }
        public string StorageAccountName { get; set; }
        public string ContainerName { get; set; }
        public string BlobType { get; set; }
        public string LocalFolderPath { get; set; }
        public string ResourceGroup { get; set; }

        /// <summary>
        /// Shared between Execute and the progress handler, which adds an entry for each file
        /// event; it is returned in both the success and the error results.
        /// </summary>
        JsonParameters result = new JsonParameters { };
        int parallelOperationsCount = 10;
        bool overwriteExistingFile = true;
        StringBuilder fileTransferErrorMessages = new StringBuilder();

        public UploadDirectoryToAzureBlobDirectoryOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
        : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            TransferCheckpoint checkpoint = null;
            DirectoryTransferContext context = null;
            Task<TransferStatus> transferProcess = null;
            CancellationTokenSource cancellationToken = new CancellationTokenSource();

            try
            {
                // Only a null BlobType is rejected here; any other value goes on to
                // Arm.GetBlobType.
                switch (BlobType)
                {
                    case null:
                        throw new Exception("Blob type input is not configured.");
                    default:
                        break;
                }

                var storageKeyResult = Arm.GetStorageAccountKeys(ResourceGroup, StorageAccountName).Result;
                // Uses the first key returned; a null response, a null key list or an empty list
                // all end in the fetch-failure exception.
                var storageKey = storageKeyResult?.Keys?.FirstOrDefault();
                if (storageKey == null)
                {
                    throw new Exception("Storage connection keys fetch failed.");
                }
                var storageAcctConnectionString = Arm.ConstructStorageAccountConnectionString(StorageAccountName, storageKey.Value);
                var storageAccount = CloudStorageAccount.Parse(storageAcctConnectionString);
                var cloudBlobContainer = Arm.GetBlobDirectory(storageAccount, ContainerName, "");

                if (InputParameters.ContainsKey($"{ContainerName}_{AzureBlobUploadCheckpointParamKey}"))
                {
                    checkpoint = CustomJsonSerializer.DeserializeJson<TransferCheckpoint>(InputParameters[$"{ContainerName}_{AzureBlobUploadCheckpointParamKey}"]);
                }

                // The checkpoint is null when the inputs hold no saved one for this container.
                context = Arm.GetDirectoryTransferContext(checkpoint);

                EventHandler<TransferEventArgs> singleObjectProgressHandler = new EventHandler<TransferEventArgs>(HandleUploadProgressEvents);
                context.FileFailed += singleObjectProgressHandler;
                context.FileSkipped += singleObjectProgressHandler;
                context.FileTransferred += singleObjectProgressHandler;
                // The callback returns overwriteExistingFile, which is true, so existing blobs at
                // the destination are replaced.
                context.ShouldOverwriteCallbackAsync = HandleShouldOverrideFileCallback;

                var uploadOptions = new UploadDirectoryOptions();
                uploadOptions.Recursive = true;
                uploadOptions.BlobType = Arm.GetBlobType(BlobType);
                var uploadOption = uploadOptions;
                // TransferManager is static, so this parallelism setting applies to every transfer
                // in the process, not just this one.
                TransferManager.Configurations.ParallelOperations = parallelOperationsCount;

                Console.WriteLine(string.Format(@"[BEFORE UPLOAD] Number of parallel operations: {0}.", TransferManager.Configurations.ParallelOperations));

                transferProcess= TransferManager.UploadDirectoryAsync(LocalFolderPath, cloudBlobContainer, uploadOption, context, cancellationToken.Token);
                // Wait blocks until completion and rethrows a faulted transfer as
                // AggregateException, which the catch below handles.
                transferProcess.Wait();

                result.Add("NumberOfFilesFailed", transferProcess.Result.NumberOfFilesFailed);
                result.Add("NumberOfFilesSkipped", transferProcess.Result.NumberOfFilesSkipped);
                result.Add("NumberOfFilesTransferred", transferProcess.Result.NumberOfFilesTransferred);

                // Skipped files also count as failure, and the messages collected by the progress
                // handler are included in the error.
                if (transferProcess.Result.NumberOfFilesFailed > 0 || transferProcess.Result.NumberOfFilesSkipped > 0)
                {
                    throw new Exception($"Transfer failed for some files. Error: {fileTransferErrorMessages}");
                }

                Console.WriteLine(string.Format(@"[AFTER UPLOAD] Number of parallel operations: {0}.", TransferManager.Configurations.ParallelOperations));

                return OperationResult.GetSuccessWithResult(
                    $"Files Uploaded to {ContainerName} successfully.", result);
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format(@"Upload to Az blob failed. OperationId: {0}. Error: {1}", OperationId, e.Message));
                if (transferProcess != null && !transferProcess.IsCompleted)
                {
                    cancellationToken.Cancel();
                }

                // Saves the last checkpoint under the same container-specific key that is read at
                // the start, so it can be supplied as input on a later run and passed to
                // GetDirectoryTransferContext.
                if (context?.LastCheckpoint != null)
                {
                    result.Add($"{ContainerName}_{AzureBlobUploadCheckpointParamKey}", CustomJsonSerializer.SerializeJson(context.LastCheckpoint));
                }                

                return OperationResult.GetCompletedWithErrorAndResult($"Upload file to Azure Blob Failed. ", e.Message, result);
            }
        }

        public void HandleUploadProgressEvents(object sender, TransferEventArgs eventArgs)
        {
            // Entries are keyed by source and destination, so a repeat event for the same pair
            // replaces the earlier entry instead of adding a new one.
            result.AddOrUpdate($"{eventArgs.Source}-{eventArgs.Destination}", CustomJsonSerializer.SerializeJson(eventArgs));

            if(eventArgs.Exception != null)
            {
                fileTransferErrorMessages.Append(eventArgs.Exception.Message);
            }
        }

        /// <summary>
        /// Ignores its arguments and returns the fixed overwrite flag for every file.
        /// </summary>
        public async Task<bool> HandleShouldOverrideFileCallback(object sender, object eventArgs)
        {
            return overwriteExistingFile;
        }
    }
}
