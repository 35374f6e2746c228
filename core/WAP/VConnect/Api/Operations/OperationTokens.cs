namespace SelbeLix.WAP.VConnect.Api.Operations
{
    /// <summary>
    /// The result messages of the deployment operations in this folder.
    /// </summary>
    internal static class OperationTokens
    {
        public const string CLEANUP_DEPLOYMENT_SUCCESS = "The deployment's temporary files were removed.";
        public const string CLEANUP_DEPLOYMENT_FAILED = "Removing the deployment's temporary files failed: {0}";
    }
}
