/*
 * Reads a script file from a base directory into lines for the inherited script runner, prefixing
 * the file path as a block comment, and holds parameter values whose presence turns on automatic
 * parameter variables.
 */
using SelbeLix.WAP.Common;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    /// <summary>
    /// Runs a script file that finalizes a VM name and passes CommandParams to it.
    /// </summary>
    public class FinalizeVMNameScriptCommand : FileBasedScript
    {
        private readonly string _scriptPath;
        private readonly string _scriptsBaseDir;

        public ParameterValues CommandParams { get; set; }

        public FinalizeVMNameScriptCommand(string scriptPath, ParameterValues commandParams, string scriptsBaseDir)
        {
            _scriptPath = scriptPath;
            // A null or empty directory falls back to the inherited ScriptsBaseDir, read once here
            // at construction.
            _scriptsBaseDir = string.IsNullOrEmpty(scriptsBaseDir) ? ScriptsBaseDir : scriptsBaseDir;
            // Parameters with null Values are swapped for an empty ParameterValues, leaving
            // IsAutoGenerateParamVariables at its inherited setting.
            if (commandParams != null && commandParams.Values != null)
            {
                CommandParams = commandParams;
                IsAutoGenerateParamVariables = true;
            }
            else
            {
                CommandParams = new ParameterValues();
            }
        }

        public bool IsScriptFileExist
        {
            get { return Utils.IsScriptFileExist(_scriptsBaseDir, _scriptPath); }
        }

        protected override IEnumerable<string> GetScriptText()
        {
            string scriptFilePath = _scriptPath;

            IEnumerable<string> contents = Utils.GetScriptFileByFullPath(_scriptsBaseDir, scriptFilePath);

            var scriptTextLines = new List<string>();
            // A null read returns an empty list, not a script holding only the path header.
            if (contents != null)
            {
                scriptTextLines.Add(string.Format("<#  {0}  #>", scriptFilePath));
                scriptTextLines.AddRange(contents);
            }
            return scriptTextLines;
        }
    }
}
