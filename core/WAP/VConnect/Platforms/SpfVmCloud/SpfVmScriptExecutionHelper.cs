/*
 * Helpers for SPF VM scripts. One runs a script command as a typed execution task and blocks until
 * it returns a result. The other saves script text to a uniquely named .ps1 file in a log folder.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud;
using System;
using System.IO;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud
{
    public class SpfVmScriptExecutionHelper
    {
        public static ExecutionTaskResult ExecuteScriptOperation<T>(
            FileBasedScript scriptCommand,
            ScriptServerInfo serverInfo,
            IAdditionalConfigSettings additionalSettings = null,
            TimeSpan? timeout = null)
            where T : ScriptResult, new()
        {
            ScriptExecutionTask<T> scriptTask = new ScriptExecutionTask<T>(scriptCommand, serverInfo);
            // Without a timeout the task keeps its own OperationTimeout.
            if (timeout.HasValue)
            {
                scriptTask.OperationTimeout = timeout.Value;
            }

            return scriptTask.QueueAndWaitForCompletion();
        }

        public static void WriteLogFile(string fileName, string fileContent, string logDirectory = null)
        {
            // Local time with seven fractional-second digits forms the base name, e.g.
            // name-<timestamp>.ps1.
            string fileTimestamp = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fffffff");
            string filePath = $"{fileName}-{fileTimestamp}.ps1";
            // When no directory is given, it defaults to a logs folder under the application's
            // base directory.
            string logFilesDir = logDirectory ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            string path = Path.Combine(logFilesDir, filePath);

            if (!Directory.Exists(logFilesDir))
            {
                Directory.CreateDirectory(logFilesDir);
            }

            const int NumberOfRetries = 500;
            int count = 1;
            // Makes up to 501 checks: on a clash the candidates name-<timestamp>-1.ps1, -2.ps1 and
            // so on are tried in turn, and if every one exists, path is left at the last
            // candidate.
            for (int i = 0; i <= NumberOfRetries; i++)
            {
                if (!File.Exists(path))
                {
                    break;
                }

                // if the file already exists, create a unique file name by appending the count at the end of the file name
                filePath = Path.GetFileName($"{fileName}-{fileTimestamp}-{count}.ps1");
                path = Path.Combine(logFilesDir, filePath);
                count++;
            }

            try
            {
                // The repeated check means an existing file is never overwritten; if all
                // candidates were taken nothing is written, and an IOException from the write is
                // ignored.
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, fileContent);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
