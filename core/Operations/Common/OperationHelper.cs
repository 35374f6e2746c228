using System.IO;

namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// Helper methods for operations.
    /// </summary>
    public static class OperationHelper
    {
        /// <summary>
        /// Current folder path of where operation parameters are held during deployments.
        /// </summary>
        /// <returns>The deployment temporary folder path.</returns>
        public static string DeploymentTempFolderPath()
        {
            // Resolves against the application base folder, not the working directory, so it stays
            // stable however the process is started.
            return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "OperationData");
        }

    }
}
