/*
 * Supplies the PowerShell text for a Script subclass from a .ps1 file named after the runtime
 * type, found through Utils.GetScriptFile under ScriptsBaseDir and ScriptLookupPaths.
 * GetScriptText returns the file's lines with a "#<path>" line first. OnProcessScriptLine replaces
 * each ".\name.ps1" line with the framed content of that file. Subclasses change where files are
 * found by overriding the virtual properties.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common.PowerShell;
using System.Reflection;
using System.IO;


namespace SelbeLix.WAP.Common
{
    public abstract class FileBasedScript : Script
    {
        protected FileBasedScript()
        {
            this.ParamsToSplitValidation = new List<string>();
        }

        bool isSkipIfFileNotExist = false;

        protected virtual string ScriptsBaseDir
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        protected virtual string[] ScriptLookupPaths
        {
            get
            {
                return new string[] {   @"Resources\CommonSripts"
                                    };
            }
        }

        protected virtual string ScriptFile
        {
            get
            {
                return (this.GetType().Name + ".ps1");
            }
        }

        public override string ScriptFileName
        {
            get
            {
                return ScriptFile;
            }
        }

        /// <summary>
        /// Both lookups pass this as an argument, so it is evaluated before GetScriptFile runs; a
        /// subclass has to override it or loading a script throws NotImplementedException.
        /// </summary>
        protected virtual string ScriptNamespace
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool IsSkipIfFileNotExist
        {
            get
            {
                return isSkipIfFileNotExist;
            }
            set
            {
                isSkipIfFileNotExist = value;
            }
        }

        protected override IEnumerable<string> GetScriptText()
        {
            var scriptFileToLookup = this.ScriptFile;
            var scriptPath = string.Empty;
            Assembly scriptExecutingAssembly = this.GetType().Assembly;
            var scriptFileContent = Utils.GetScriptFile(scriptFileToLookup, this.ScriptsBaseDir, this.ScriptLookupPaths, this.ScriptNamespace, scriptExecutingAssembly, out scriptPath, IsSkipIfFileNotExist);
            // A null result from the lookup is returned as null, not as an empty list.
            if (scriptFileContent != null)
            {
                var pathHeader = string.Format("#{0}", scriptPath);
                var scriptContents = new List<string>() { pathHeader };
                scriptContents.AddRange(scriptFileContent);
                return scriptContents;
            }

            return null;
        }

        protected override string OnProcessScriptLine(string script)
        {
            // For ".\Helper.ps1", the first two characters are dropped and "Helper.ps1" is looked
            // up. The skip-if-missing flag is passed as false here, whatever IsSkipIfFileNotExist
            // says.
            if (script.StartsWith(".\\") && script.Contains(".ps1"))
            {
                var scriptExecutingAssembly = this.GetType().Assembly;
                string scriptPath;

                var scriptFileContents = Utils.GetScriptFile(script.Substring(2), this.ScriptsBaseDir, this.ScriptLookupPaths, this.ScriptNamespace, scriptExecutingAssembly, out scriptPath, false);


                List<string> processedLines = new List<string>();
                processedLines.Add($"#{scriptPath}");
                processedLines.AddRange(scriptFileContents);
                // The path header and the end marker frame the inlined lines, and everything is
                // joined into one string that replaces the include line.
                processedLines.Add($"{Environment.NewLine}#End of Script File{Environment.NewLine}");
                return string.Join(Environment.NewLine, processedLines);
            }

            return script;
        }
    }
}
