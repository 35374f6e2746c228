/*
 * Runs an optional script that pre-validates a VM name for a subscription, taking both values from
 * the input. IsScriptFileExist lets a caller check for the file first. GetScriptText returns the
 * file's lines headed by a comment naming the path.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class PreValidateVMNameScriptCommand : FileBasedScript
    {
        private readonly string _scriptPath;
        private readonly string _scriptsBaseDir;

        public string VMName { get; set; }
        public string SubscriptionId { get; set; }

        public PreValidateVMNameScriptCommand(string scriptPath, ValidateVMNameInput input, string scriptsBaseDir)
        {
            // input must not be null, or this line throws NullReferenceException.
            VMName = input.VMName;
            SubscriptionId = input.SubscriptionId;
            _scriptPath = scriptPath;
            _scriptsBaseDir = string.IsNullOrEmpty(scriptsBaseDir) ? ScriptsBaseDir : scriptsBaseDir;
            IsAutoGenerateParamVariables = true;
        }

        public bool IsScriptFileExist
        {
            get { return SelbeLix.WAP.Common.Utils.IsScriptFileExist(_scriptsBaseDir, _scriptPath); }
        }

        protected override IEnumerable<string> GetScriptText()
        {
            string scriptFilePath = _scriptPath;

            IEnumerable<string> contents = SelbeLix.WAP.Common.Utils.GetScriptFileByFullPath(_scriptsBaseDir, scriptFilePath);

            var scriptTextLines = new List<string>();
            // A null result from GetScriptFileByFullPath yields an empty list, without even the
            // header comment, rather than an exception.
            if (contents != null)
            {
                scriptTextLines.Add(string.Format("<#  {0}  #>", scriptFilePath));
                scriptTextLines.AddRange(contents);
            }
            return scriptTextLines;
        }
    }
}
