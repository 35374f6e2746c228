using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Inheriting from script, TextScript class will initialize the script text, so that, it can be run
    /// </summary>
    public class TextScript : Script
    {
        /// <summary>
        /// The texts are kept as separate entries; ScriptClient joins them with CRLF when the
        /// script runs.
        /// </summary>
        private List<string> scriptTexts;

        /// <summary>
        /// Initializes new instance of TextScript class
        /// </summary>
        /// <param name="scriptTexts">Script text</param>
        public TextScript(params string[] scriptTexts)
        {
            // The array is copied into a new list, so later changes to the caller's array are not
            // seen; a null array throws.
            this.ScriptTexts = new List<string>(scriptTexts);
        }

        /// <summary>
        /// Initializes new instance of TextScript class
        /// </summary>
        /// <param name="scriptTexts">Script text</param>
        public TextScript(IEnumerable<string> scriptTexts)
        {
            // The sequence is enumerated once here, and a null sequence throws
            // ArgumentNullException.
            this.ScriptTexts = new List<string>(scriptTexts);
        }
        /// <summary>
        /// Gets/Sets script text
        /// </summary>
        public List<string> ScriptTexts
        {
            get { return this.scriptTexts; }
            set { this.scriptTexts = value; }
        }

        /// <summary>
        /// Gets script text
        /// </summary>
        /// <returns>List of string</returns>
        protected override IEnumerable<string> GetScriptText()
        {
            return this.ScriptTexts;
        }

        /// <summary>
        /// Process script line
        /// </summary>
        /// <param name="script">Script text</param>
        /// <returns>Script line text</returns>
        protected override string OnProcessScriptLine(string script)
        {
            // Lines pass through unchanged; no substitution is done for plain text scripts.
            return script;
        }
    }
}
