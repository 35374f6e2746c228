/*
 * Runs an external program built from the properties set on the instance and turns its outcome
 * into an OperationResult. Execute passes FileName and Arguments through the base class's
 * ProcessParameters and starts the program with redirected output, optionally under other
 * credentials. It then either returns at once or waits for the program to exit. After waiting, it
 * checks the exit code against SuccessExitCode unless that check is skipped. The result parameters
 * come from a JSON result file if one exists, or else from standard output stored under a single
 * key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using SelbeLix.Infra.Operations.Common.OperationContracts;
using Newtonsoft.Json;

namespace SelbeLix.Infra.Operations.Common.CommonOperations
{
    public class ExecuteCommandLineOp : AbstractOperation
    {
        #region Constructors

        public ExecuteCommandLineOp(JsonParameters inputParameters) : base(inputParameters)
        {
        }

        #endregion

        #region Public Properties

        public string FileName { get; set; }

        public string Arguments { get; set; }

        /// <summary>
        /// Left unset, this is 0, so a zero exit code counts as success.
        /// </summary>
        public int SuccessExitCode { get; set; }

        /// <summary>
        /// Zero or negative values fall back to 240 seconds in Execute.
        /// </summary>
        public int ProcessTimeoutSeconds { get; set; }

        /// <summary>
        /// When set, Execute returns right after start, and no output, exit code or result file is
        /// examined.
        /// </summary>
        public bool NotWaitForCompletion { get; set; }

        public bool SkipExitCodeValidation { get; set; }

        public string WorkingDirectory { get; set; }

        public string Domain { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Only null falls back to "output"; an empty string is used as the key as it stands.
        /// </summary>
        public string OutputParameter { get; set; }

        public string ResultFile { get; set; }

        #endregion

        #region Main Method

        public override OperationResult Execute()
        {
            string fileName = ProcessParameters(FileName);
            string arguments = ProcessParameters(Arguments);
            // For example, 0 or -5 gives 240, while 30 stays 30.
            int timeOutSeconds = ProcessTimeoutSeconds <= 0 ? 240 : ProcessTimeoutSeconds;

            // UseShellExecute must be false for stream redirection and for the credentials set
            // below to apply.
            ProcessStartInfo procInfo = new ProcessStartInfo(fileName, arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            if (!string.IsNullOrEmpty(Domain))
            {
                procInfo.Domain = Domain;
            }

            if (!string.IsNullOrEmpty(UserName))
            {
                procInfo.UserName = UserName;
            }

            // ProcessStartInfo.Password takes a SecureString, so the plain text is copied in one
            // character at a time.
            if (!string.IsNullOrEmpty(Password))
            {
                procInfo.Password = new SecureString();
                foreach (char c in Password.ToCharArray())
                {
                    procInfo.Password.AppendChar(c);
                }
            }

            procInfo.WorkingDirectory = !string.IsNullOrEmpty(WorkingDirectory)
                ? WorkingDirectory
                : GetCurrentDirectory();

            // Uses the raw FileName and Arguments, not the values returned by ProcessParameters.
            string currentOpTrackingId = $"FileName: {FileName}. Arguments: {Arguments}";
            string outputParameter = OutputParameter ?? "output";

            Process process = new Process { StartInfo = procInfo };

            if (process.Start())
            {
                if (NotWaitForCompletion)
                {
                    // Asynchronous reads keep the redirected pipes draining after this method
                    // returns.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    return OperationResult.GetSuccess($"Successfully started. {currentOpTrackingId}", null);
                }

                //Get Output and Error
                var errorTask = process.StandardError.ReadToEndAsync();
                // Reading stderr asynchronously while reading stdout keeps either pipe from
                // filling and stalling the child. ReadToEnd returns only once stdout closes, so
                // the wait below starts after that.
                var output = process.StandardOutput.ReadToEnd();
                var error = errorTask.Result;

                // With the default of 240 seconds, this waits 240000 ms.
                if (!process.WaitForExit((int)TimeSpan.FromSeconds(timeOutSeconds).TotalMilliseconds))
                {
                    return OperationResult.GetCompletedWithError($"Process not completed. {currentOpTrackingId}", null, null);
                }

                // For example, exit code 1 with SuccessExitCode 0 fails here unless
                // SkipExitCodeValidation is true.
                if (!SkipExitCodeValidation && process.ExitCode != SuccessExitCode)
                {
                    return OperationResult.GetCompletedWithError(
                        $"Process completed, but returned un-expected exit code '{process.ExitCode}', Expecting: '{SuccessExitCode}'. Output: '{output}'. Error: '{error}'. Either set the correct expected error code in SuccessErrorCode or You can skip return code validation by setting SkipErrorCodeValidation. {currentOpTrackingId}", null, null);
                }

                JsonParameters outParams = null;
                // A result file that exists takes precedence over stdout; a missing path falls
                // back to stdout.
                if (!String.IsNullOrEmpty(ResultFile) && File.Exists(ResultFile))
                {
                    var fileText = File.ReadAllText(ResultFile);
                    try
                    {
                        outParams = JsonConvert.DeserializeObject<JsonParameters>(fileText);
                    }
                    catch (JsonReaderException)
                    {
                        // Text that is not valid JSON is kept whole under the output key; other
                        // exceptions are not caught here.
                        outParams = new JsonParameters
                        {
                            {outputParameter, fileText}
                        };
                    }
                }
                else
                {
                    outParams = new JsonParameters {{outputParameter, output}};
                }

                return OperationResult.GetSuccessWithResult(
                    $"Process completed successfully. Exit Code: '{process.ExitCode}' Output: '{output}'. Message: '{error}'. {currentOpTrackingId}",
                    outParams);
            }
            // Reached when Start returns false, and reports the processed file name and arguments.
            return OperationResult.GetCompletedWithError(
                $"Unable to start the Process. FileName: {fileName}. Arguments: {arguments}", null, null);
        }

        #endregion
    }
}
