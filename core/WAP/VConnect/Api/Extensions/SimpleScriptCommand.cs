/*
 * Runs PowerShell text supplied in memory rather than loaded from a file, with caller-given
 * parameters, assets and variables, and passes each line through unchanged.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class SimpleScriptCommand : Script
    {
        private readonly string _scriptText;

        public ParameterValues ParamValues { get; set; }

        public bool IsAsyncCallback { get; set; }
        public string AsyncStateJson { get; set; }

        public SimpleScriptCommand(
            string scriptText,
            ParameterValues paramValues,
            Dictionary<string, string> scriptAssets = null,
            Dictionary<string, Object> scriptVariables = null, bool isAsyncCallback = false, string asyncStateJson = null)
        {
            this._scriptText = scriptText;
            this.ScriptAssets = scriptAssets;

            if (scriptVariables != null)
            {
                foreach (var x in scriptVariables)
                {
                    this.ScriptVariables.Add(x.Key, x.Value);
                }
            }

            this.IsAsyncCallback = isAsyncCallback;
            if (!string.IsNullOrEmpty(asyncStateJson))
            {
                // Sanitized only when non-empty; otherwise it stays null.
                this.AsyncStateJson = InputTextSanitizer.GetSanitizedText(asyncStateJson);
            }
            ParamValues = paramValues;

            this.IsAutoGenerateParamVariables = true;
        }

        protected override IEnumerable<string> GetScriptText()
        {
            // Splits only on CRLF and keeps empty lines; for example, "a\r\n\r\nb" gives "a", "",
            // "b". Text with bare LF line breaks stays a single line, and a null script text
            // throws here.
            return this._scriptText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
        }

        protected override string OnProcessScriptLine(string script)
        {
            // Returns each line unchanged, so no per-line rewriting is applied.
            return script;
        }
    }
}
