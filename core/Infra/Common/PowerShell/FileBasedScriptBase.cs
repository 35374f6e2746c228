/*
 * Loads a script's text from a .ps1 file that Utils resolves from the base directory, the lookup
 * folders, the namespace and the subclass's assembly. Dot-sourced .ps1 files inside it are
 * inlined. GetScriptText puts a comment naming the resolved path before the loaded lines.
 * OnProcessScriptLine replaces each dot-source line with the included file's text and a closing
 * marker.
 */
namespace SelbeLix.Infra.Common.PowerShell
{
	using System;
	using System.Collections.Generic;

	public abstract class FileBasedScriptBase : Script
	{
		protected internal String ScriptsBaseDir = AppDomain.CurrentDomain.BaseDirectory;
		private readonly List<string> _scriptLookupPaths = new List<string>(new[] { "Scriptlets" });

		protected FileBasedScriptBase()
		{
			ParamsToSplitValidation = new List<String>();
		}

		protected internal virtual List<string> ScriptLookupPaths
		{
			get
			{
				return _scriptLookupPaths;
			}
		}

		protected internal virtual string ScriptFile
		{
			get
			{
				// By default the file is named after the concrete class, so a subclass GetVm reads
				// GetVm.ps1.
				return GetType().Name + ".ps1";
			}
		}

		public override string ScriptFileName
		{
			get
			{
				return ScriptFile;
			}
		}

		protected internal virtual string ScriptNamespace { get; set; }
		public virtual bool IsSkipIfFileNotExist { get; set; }

		protected override IEnumerable<string> GetScriptText()
		{
			var sFile = this.ScriptFile;
			var fullFilePath = String.Empty;
			var assembly = this.GetType().Assembly;
			var lines = Utils.GetScriptFile(sFile, ScriptsBaseDir, ScriptLookupPaths.ToArray(), ScriptNamespace, assembly, out fullFilePath, IsSkipIfFileNotExist);

			if (lines != null)
			{
				var texts = new List<string>();

				texts.Add(String.Format("<#  {0}  #>", fullFilePath));
				texts.AddRange(lines);

				return texts;
			}

			// A null here makes Script.ProcessScripts return null, so Run yields an empty list.
			return null;
		}

		protected override string OnProcessScriptLine(string script)
		{
			if (script.StartsWith(".") && script.Contains(@".ps1"))
			{
				var assembly = this.GetType().Assembly;
				// Substring(2) drops the dot and the separator after it, so '. Common.ps1' gives
				// 'Common.ps1'.
				var sFile = script.Substring(2);
				var fullFileName = String.Empty;
				// Passes false for skip-if-missing, whatever IsSkipIfFileNotExist says.
				var lines = Utils.GetScriptFile(sFile, this.ScriptsBaseDir, this.ScriptLookupPaths.ToArray(), ScriptNamespace, assembly, out fullFileName, false);
				var texts = new List<string>();

				texts.Add("# Included from: " + fullFileName);
				texts.AddRange(lines);
				texts.Add(Environment.NewLine + "# ****************************************** #" + Environment.NewLine);

				var finalData = String.Join(Environment.NewLine, texts);

				return finalData;
			}

			return script;
		}
	}
}
