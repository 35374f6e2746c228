namespace SelbeLix.WAP.Common.PowerShell
{
    using System.Collections.Generic;

    /// <summary>
    /// Script whose lines come from the caller instead of a file or resource, so there is nothing
    /// to look up and no includes are expanded.
    /// </summary>
    public class TextScript : Script
    {
        public List<string> ScriptTexts { get; set; } 
        /// <summary>
        /// Text script constructor
        /// </summary>
        /// <param name="scriptTexts">List of commands to execute</param>
        public TextScript(params string[] scriptTexts)
        {
            // The list is copied, so later changes to the caller's array do not reach the script;
            // a null array throws here.
            ScriptTexts = new List<string>(scriptTexts);
        }

        /// <summary>
        /// Text script constructor
        /// </summary>
        /// <param name="scriptTexts">List of commands to execute</param>
        public TextScript(IEnumerable<string> scriptTexts)
        {
            ScriptTexts = new List<string>(scriptTexts);
        }
        protected override IEnumerable<string> GetScriptText()
        {
            return this.ScriptTexts;
        }

        protected override string OnProcessScriptLine(string script)
        {
            // Lines pass through unchanged, so a ". .\x.ps1" line stays a plain dot-source.
            return script;
        }
    }
}
