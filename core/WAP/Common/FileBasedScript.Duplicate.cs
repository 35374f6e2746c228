/*
 * Script whose PowerShell text is loaded from a .ps1 file named after the concrete class, for
 * example "GetVmInfo.ps1" searched as BaseDirectory\Scriptlets\GetVmInfo.ps1. When no file is
 * found, an embedded resource under ScriptNamespace is tried instead. GetScriptText prepends a
 * block comment naming the source. OnProcessScriptLine replaces dot-sourced .ps1 lines with the
 * text of the referenced file, found the same way.
 */
using SelbeLix.WAP.Common.PowerShell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Web.Configuration;

namespace SelbeLix.WAP.Common
{
    public abstract class FileBasedScript : Script
    {
        protected internal string ScriptsBaseDir = AppDomain.CurrentDomain.BaseDirectory;
        protected internal virtual string[] ScriptLookupPaths => new[] { "Scriptlets" };
        protected internal virtual string ScriptFile => this.GetType().Name + ".ps1" ;
        public override string ScriptFileName => ScriptFile;
        protected internal virtual string ScriptNamespace
        {
            get
            {
                // Subclasses that rely on embedded resources must override this; without it the
                // resource fallback is given no namespace.
                throw new InvalidOperationException("No script namespace is defined for " + this.GetType().Name);
            }
        }

        public virtual bool IsSkipIfFileNotExist { get; set; }

        /// <summary>
        /// Converts the default ScriptNamespace throw into null so that subclasses without
        /// resources can still load from disk. With a null namespace, string.Format produces a
        /// resource name beginning with ".".
        /// </summary>
        private string GetScriptNamespaceOrNull()
        {
            try
            {
                return ScriptNamespace;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
        protected FileBasedScript()
        {
            ParamsToSplitValidation = new List<string>();
        }
        protected override IEnumerable<string> GetScriptText()
        {
            string currentScriptFileName = ScriptFile;
            string scriptFileFullPath = string.Empty;
            var assembly = this.GetType().Assembly;
            // IsSkipIfFileNotExist lets a subclass get null back instead of trying an embedded
            // resource.
            var lines = Utils.GetScriptFile(currentScriptFileName, ScriptsBaseDir, ScriptLookupPaths, GetScriptNamespaceOrNull(), assembly, out scriptFileFullPath, IsSkipIfFileNotExist);
            if (lines != null)
            {
                var result = new List<string>();
                // The path is wrapped in <# #> so PowerShell treats the header as a comment.
                result.Add($"<#  {scriptFileFullPath}  #>");
                result.AddRange(lines);
                return result;
            }
            return null;
        }

        protected override string OnProcessScriptLine(string script)
        {
            // Only lines that start with "." and mention ".ps1" are expanded; every other line
            // passes through unchanged.
            if (!script.StartsWith(".") || !script.Contains(".ps1"))
            {
                return script;
            }

            var assembly = this.GetType().Assembly;
            // Drops the first two characters, the dot-source operator and its space. For example,
            // ". .\Common.ps1" becomes ".\Common.ps1".
            var currentScriptFileName = script.Substring(2);
            string scriptFileFullPath = string.Empty;
            // Passes false so that included files always fall back to embedded resources.
            var lines = Utils.GetScriptFile(currentScriptFileName, ScriptsBaseDir, ScriptLookupPaths, GetScriptNamespaceOrNull(), assembly, out scriptFileFullPath, false);
            var processedScript = new List<string>();
            processedScript.Add("# Included from: " + scriptFileFullPath);
            processedScript.AddRange(lines);
            processedScript.Add(Environment.NewLine + "# ****************************************** #" + Environment.NewLine);
            return string.Join(Environment.NewLine, processedScript);
        }
    }

}
