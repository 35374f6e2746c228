/*
 * Runs an external program as one operation step. File name and arguments are expanded by
 * ProcessParameters, and a ProcessStartInfo is built with redirected streams, optional credentials
 * and a working directory. With NotWaitForCompletion set, Execute returns as soon as the process
 * starts. Otherwise it reads both streams, waits up to the timeout and checks the exit code
 * against SuccessExitCode. It then returns either the parsed ResultFile contents or stdout under
 * the output parameter name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using SelbeLix.Operations.Common;
using Newtonsoft.Json;

namespace SelbeLix.Infra.Operations.Common.CommonOperations
{
    public class ExecuteCommandLineOp : AbstractOperation
    {

        public string FileName { get; set;}
        
        public string Arguments { get; set; }

        /// <summary>
        /// Exit code counted as success; it is 0 unless set, and it is ignored when
        /// SkipExitCodeValidation is true.
        /// </summary>
        public int SuccessExitCode { get; set;}

        /// <summary>
        /// Zero or negative values fall back to 240 seconds.
        /// </summary>
        public int ProcessTimeoutSeconds { get; set; }
        /// <summary>
        /// When true, Execute reports success right after start, with no exit code, output or
        /// result file.
        /// </summary>
        public bool NotWaitForCompletion { get; set; }
        public bool SkipExitCodeValidation { get; set; }
        public string WorkingDirectory { get; set; }

        public string Domain { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Plain text that is copied char by char into a SecureString on the start info.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Output parameter name.
        /// The output of the script will be stored in this variable.
        /// </summary>
        public string OutputParameter { get; set; }

        /// <summary>
        /// When set and present after exit, this file's contents become the result instead of
        /// stdout.
        /// </summary>
        public string ResultFile { get; set; }

        public ExecuteCommandLineOp(JsonParameters inputParameters) : base(inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            // Expansion happens here only; opMeta further down still reports the raw FileName and
            // Arguments.
            string fileNameProcessed = ProcessParameters(FileName);
            string argumentsProcessed = ProcessParameters(Arguments);

            // For example, 0 gives 240 s and 30 gives 30 s.
            int timeout = ProcessTimeoutSeconds <= 0 ? 240 : ProcessTimeoutSeconds;
            // Redirection and the credential fields both need UseShellExecute set to false.
            ProcessStartInfo start = new ProcessStartInfo(fileNameProcessed, argumentsProcessed)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            if (!string.IsNullOrEmpty(Domain))
            {
                start.Domain = Domain;
            }

            if (!string.IsNullOrEmpty(UserName))
            {
                start.UserName = UserName;
            }

            if (!string.IsNullOrEmpty(Password))
            {
                start.Password = new SecureString();
                foreach (char @char in Password)
                {
                    start.Password.AppendChar(@char);
                }
            }

            // An empty WorkingDirectory falls back to the base class's GetCurrentDirectory.
            start.WorkingDirectory = !string.IsNullOrEmpty(WorkingDirectory) ? WorkingDirectory : GetCurrentDirectory();

             string opMeta = $"FileName: {FileName}. Arguments: {Arguments}";

            // The key falls back to "output" only on null; an empty OperationParameter string is
            // used as it is.
            string outputParameterName = OutputParameter ?? "output";
            Process process = new Process {StartInfo = start};
            if (process.Start())
            {
                if (NotWaitForCompletion)
                {
                    // Asynchronous reads drain the redirected pipes while the operation returns
                    // without waiting.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    return
                        OperationResult.GetSuccess("Successfully started. " + opMeta);
                }
                // Stderr is read in the background while stdout is read here, so a full stderr
                // buffer can't stall the stdout read.
                var errorTask = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                string error = errorTask.Result;

                // Seconds become milliseconds, so 240 gives 240000.
                bool result = process.WaitForExit((int)TimeSpan.FromSeconds(timeout).TotalMilliseconds);
                if (!result)
                {
                    return OperationResult.GetCompletedWithError($"Process not completed. {opMeta}");
                }

                if (!SkipExitCodeValidation && process.ExitCode != SuccessExitCode)
                {
                    return OperationResult.GetCompletedWithError($"Process completed, but returned un-expected exit code '{process.ExitCode}', Expecting: '{SuccessExitCode}'. " +
                                                                 $"Output: '{output}'. Error: '{error}'. Either set the correct expected error code in SuccessErrorCode or " +
                                                                 $"You can skip return code validation by setting SkipErrorCodeValidation. " +
                                                                 $"{opMeta}");
                }

                JsonParameters resultJson=null;
                // The result file is used only if it is named and exists at this point; otherwise
                // stdout is used.
                if (!string.IsNullOrEmpty(ResultFile) && File.Exists(ResultFile))
                {
                    string resultString = File.ReadAllText(ResultFile);
                    try
                    {
                        resultJson = JsonConvert.DeserializeObject<JsonParameters>(resultString);
                    }
                    catch (JsonReaderException)
                    {
                        // Text that isn't valid JSON is kept raw under the output key.
                        resultJson = new JsonParameters{[outputParameterName] = resultString};
                    }
                }
                else
                {
                    resultJson  = new JsonParameters {[outputParameterName] = output};
                }
                return OperationResult.GetSuccessWithResult($"Process completed successfully. Exit Code: '{process.ExitCode}' Output: '{output}'. Message: '{error}'. {opMeta}",
                    resultJson);
            }
            else
            {
                // This message shows the expanded values, not the raw ones.
                return OperationResult.GetCompletedWithError($"Unable to start the Process. FileName: {fileNameProcessed}. Arguments: {argumentsProcessed}");
            }
        }

    }
}
