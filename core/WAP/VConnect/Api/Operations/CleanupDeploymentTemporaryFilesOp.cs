/*
 * Deletes temporary deployment directories from two sources, in order: first a JSON array of paths
 * read from the input parameters under the TEMPORARY_PATHS_TO_CLEAN key, then the
 * TemporaryPathsToClean list set on the object. Paths that are not existing directories are
 * skipped, and each deletion removes the whole tree. An exception stops the run where it occurs
 * and is returned as a completed-with-error result, while directories already removed stay
 * removed. The operation only runs synchronously, so asking for an async result throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Common.Operations;


namespace SelbeLix.WAP.VConnect.Api.Operations
{ 
    public class CleanupDeploymentTemporaryFilesOp : CommonOperationBase
    {
        public CleanupDeploymentTemporaryFilesOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
            TemporaryPathsToClean = new List<string>();
        }

        public static string TemporaryPathParam
        {
            get { return "TEMPORARY_PATHS_TO_CLEAN"; }
        }

        private List<string> _temporaryPathsToClean;
        public List<string> TemporaryPathsToClean
        {
            get
            {
                return _temporaryPathsToClean;
            }
            set
            {
                _temporaryPathsToClean = value;
            }
        }

        public override OperationResult Execute()
        {
            string tempPath;
            try
            {
                string json;
                // A missing key skips this source. Paths from the JSON array are used exactly as
                // given, with no empty-string check or base-directory resolution, unlike the list
                // property handled below.
                if (InputParameters.TryGetValue(TemporaryPathParam, out json))
                {
                    var tempPaths = JsonConvert.DeserializeObject<List<string>>(json);
                    foreach (var path in tempPaths)
                    {
                        if (Directory.Exists(path))
                        {
                            Directory.Delete(path, true);
                        }
                    }
                }
                
                foreach (var tempPath1 in TemporaryPathsToClean)
                {
                    if (!string.IsNullOrEmpty(tempPath1))
                    {
                        tempPath = tempPath1;
                        // A relative entry is resolved against the application's base directory
                        // rather than the process's current directory. For example, "temp\deploy1"
                        // becomes BaseDirectory\temp\deploy1.
                        if (!Path.IsPathRooted(tempPath))
                        {
                            tempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tempPath);
                        }

                        if (Directory.Exists(tempPath))
                        {
                            Directory.Delete(tempPath, true);
                        }
                    }
                }

                
                return OperationResult.GetSuccessWithResult(OperationTokens.CLEANUP_DEPLOYMENT_SUCCESS, null);
            }
            catch (Exception e)
            {
                // The exception text is formatted into the failure token. A partly finished
                // cleanup is reported only as this failure, with no list of what was already
                // deleted.
                return OperationResult.GetCompletedWithError(string.Format(OperationTokens.CLEANUP_DEPLOYMENT_FAILED, e), null, null);
            }
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException();
        }
    }
}
