/*
 * Runs a given script file against one VM, with template parameters, optional extra assets and
 * variables, and optional async callback state. The constructor copies each supplied variable into
 * ScriptVariables and sets IsAutoGenerateParamVariables. ScriptFile returns the given file name.
 * ScriptsBaseDir falls back to the application base directory when no directory is supplied.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class VMScriptCommand : VMOperationBase
    {
        private readonly string _scriptFileName;
        private readonly string _scriptsBaseDir;
        public ParameterValues TemplateParams { get; set; }

        public bool IsAsyncCallback { get; set; }
        public string AsyncStateJson { get; set; }

        public VMScriptCommand(VSphereConnInfo vsc, VMwareVMLocation vmLocation, string subscriptionId, string vmName, ParameterValues templateParams,
            string scriptFileName, string scriptsBaseDir, Dictionary<string, string> scriptAssets = null, Dictionary<string, object> scriptVariables = null,
            bool isAsyncCallback = false, string asyncStateJson = null, string hostName = null, string vmId = null)
            : base(vsc, vmLocation, subscriptionId, vmName, hostName, vmId)
        {
            _scriptFileName = scriptFileName;
            _scriptsBaseDir = scriptsBaseDir;
            // Assigned as given, so a null scriptAssets leaves ScriptAssets null.
            ScriptAssets = scriptAssets;
            if (scriptVariables != null)
            {
                // Caller variables are added one by one after the base constructor's own entries,
                // including VIServerCred.
                foreach (var kv in scriptVariables)
                {
                    ScriptVariables.Add(kv.Key, kv.Value);
                }
            }
            IsAsyncCallback = isAsyncCallback;
            // Null or empty async state leaves AsyncStateJson null; any other text is stored only
            // after InputTextSanitizer processes it.
            if (!string.IsNullOrEmpty(asyncStateJson))
            {
                AsyncStateJson = InputTextSanitizer.GetSanitizedText(asyncStateJson);
            }
            TemplateParams = templateParams;
            IsAutoGenerateParamVariables = true;
        }

        protected override string ScriptFile
        {
            get { return _scriptFileName; }
        }

        protected override string ScriptsBaseDir
        {
            get
            {
                // Unlike commands that take the inherited ScriptsBaseDir, the fallback here is the
                // AppDomain base directory.
                if (!string.IsNullOrEmpty(_scriptsBaseDir))
                {
                    return _scriptsBaseDir;
                }
                else
                {
                    return AppDomain.CurrentDomain.BaseDirectory;
                }
            }
        }
    }
}
