/*
 * Runs a named script file against one VM, returning that name as ScriptFile, with optional async
 * callback state. Guest credentials, script text and type, and the async and wait settings are
 * left for callers to set through properties. IsAutoGenerateParamVariables is turned off.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.VM;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class VCenterVmCustomInvokeScriptCommand : VMOperationBase
    {
        private readonly string _scriptFileName;

        public bool IsAsyncCallback { get; set; }
        public string AsyncStateJson { get; set; }
        public string ScriptText { get; set; }
        public string GuestUser { get; set; }
        public string GuestPassword { get; set; }
        public string ScriptType { get; set; }
        public bool IsRunAsync { get; set; }
        public int ToolsWaitSecs { get; set; }
        public bool IsWaitForAsyncCompletion { get; set; }

        public VCenterVmCustomInvokeScriptCommand(VSphereConnInfo vsc, VMwareVMLocation vmLocation, string subscriptionId, string vmName, string scriptFileName,
            bool isAsyncCallback = false, string asyncStateJson = null, string hostName = null, string vmId = null)
            : base(vsc, vmLocation, subscriptionId, vmName, hostName)
        {
            _scriptFileName = scriptFileName;
            IsAsyncCallback = isAsyncCallback;
            // The VM id is set here because the base call passes only the host name to the
            // VSphereConnInfo constructor.
            VMId = vmId;
            // AsyncStateJson stays null when none is given; otherwise it holds the text returned
            // by InputTextSanitizer.
            if (!string.IsNullOrEmpty(asyncStateJson))
            {
                AsyncStateJson = InputTextSanitizer.GetSanitizedText(asyncStateJson);
            }
            IsAutoGenerateParamVariables = false;
        }

        protected override string ScriptFile
        {
            get { return _scriptFileName; }
        }
    }
}
