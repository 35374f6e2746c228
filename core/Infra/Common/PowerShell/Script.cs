/*
 * Builds a PowerShell script from a subclass's text and public properties, runs it through an
 * IScriptClient and maps the returned objects to typed results. GetScriptParams turns properties
 * into PowerShell literals keyed by name. ProcessScripts emits a header, optional variable
 * assignments, then each non-comment line after OnProcessScriptLine with @(Name) tokens replaced,
 * then any extra commands. GetResults keeps only returned objects that have a non-null IsSuccess
 * property and converts them with PSObjectParser.
 */
namespace SelbeLix.Infra.Common.PowerShell
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Management.Automation;
	using System.Reflection;
	using System.Text.RegularExpressions;
	using SelbeLix.WAP.Common.PowerShell;

	public abstract class Script
	{
		protected internal List<string> ParamsToSplitValidation { get; set; }

		protected Script()
		{
			ParamsToSplitValidation = new List<string>();
		}

		protected internal bool IsAutoGenerateParamVariables { get; set; }

		public virtual string ScriptFileName
		{
			get
			{
				return "Unknown";
			}
		}

		protected abstract IEnumerable<string> GetScriptText();

		protected abstract string OnProcessScriptLine(string script);

		public virtual List<T> Run<T>(IScriptClient client) where T : class, new()
		{
			var scriptText = this.GetProcessedScript();

			if (scriptText != null)
			{
				var results = client.RunScript(scriptText, null);

				return GetResults<T>(results);
			}
			else
			{
				return new List<T>();
			}
		}

		public static List<T> GetResults<T>(Collection<PSObject> psResults) where T : class, new()
		{
			var results = new List<T>();

			foreach (var psObject in psResults)
			{
				if (psObject == null)
				{
					continue;
				}

				var successProp = psObject.Properties.FirstOrDefault(p => p.Name == "IsSuccess");

				if (successProp == null || successProp.Value == null)
				{
					continue; // this object doesn't have execution status, possibly an exception stack.
				}

				var res = Get<T>(psObject);

				results.Add(res);
			}

			return results;
		}

		public static T Get<T>(PSObject obj) where T : class, new()
		{
			var type = typeof(T);

			return PSObjectParser.Get(type, obj) as T;
		}

		public string GetProcessedScript()
		{
			var scriptlet = this.GetScriptParams();
			var scriptTexts = ProcessScripts(scriptlet);

			if (scriptTexts != null)
			{
				var scriptText = String.Join(Environment.NewLine, scriptTexts);

				return scriptText;
			}

			return null;
		}

		protected virtual List<string> ProcessScripts(Dictionary<string, string> scriptletParams)
		{
			var texts = new List<string>();

			texts.Add(String.Format("<#  VConnect ScriptName: {0}  #>", this.ScriptFileName));

			if (IsAutoGenerateParamVariables)
			{
				texts.Add("#   Auto Generated Variables from Param List");

				// Each entry becomes an assignment such as $Count = 5, using the literal that
				// GetScriptParams already built.
				foreach (var kv in scriptletParams)
				{
					var script = "$" + kv.Key + " = " + kv.Value;

					texts.Add(script);
				}
			}

			var lines = GetScriptText();

			if (lines != null)
			{
				foreach (var l in lines)
				{
					// Lines starting with //, *, -- or # are dropped. The <# path #> line from a
					// file-based script starts with < and is kept.
					if (l.StartsWith("//") || l.StartsWith("*") | l.StartsWith("--") | l.StartsWith("#"))
					{
						// Comments
						continue;
					}

					var line = OnProcessScriptLine(l);

					foreach (var kv in scriptletParams)
					{
						// The key is inserted into a regex pattern and matched ignoring case, so
						// @(vmname) also matches key VmName. Replacing through a MatchEvaluator
						// keeps any $ in the value from being read as a substitution.
						var regex = String.Format(@"@\({0}\)", kv.Key);

						// Tokens
						line = Regex.Replace(line, regex, m => kv.Value, RegexOptions.IgnoreCase);
					}

					texts.Add(line);
				}

				texts.AddRange(GetAdditionalCommands());

				return texts;
			}

			return null;
		}

		private static readonly PowershellValueSerializer VSer = new PowershellValueSerializer();

		protected internal virtual Dictionary<string, string> GetScriptParams()
		{
			var dict = new Dictionary<string, string>();
			// Reads every public instance property of the concrete type, inherited ones included,
			// so ScriptFileName and IsSkipIfFileNotExist reach the serializer too.
			var propArray = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);

			foreach (var prop in propArray)
			{
				var pName = prop.Name;

				// skip script properties
				if (pName.Equals("ScriptTexts", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				var pType = prop.PropertyType;
				var value = prop.GetValue(this);
				string str;

				// Checks run in this order: types the value serializer accepts, then
				// ParameterValues, then IPowershellSerializable. A property matching none is left
				// out.
				if (VSer.TrySerializeType(pType, pName, value, out str))
				{
					// first scriptlet wins
					AddIfNotExists(dict, pName, str);
				}
				else if (prop.PropertyType == typeof(ParameterValues))
				{
					var paramValues = (ParameterValues)value;

					// Expands into one entry per contained value instead of one entry for the
					// property.
					AddParamDefParams(paramValues, dict);
				}
				else if (typeof(IPowershellSerializable).IsAssignableFrom(prop.PropertyType))
				{
					AddIfNotExists(dict, pName, GetPowershellObjectNotation((IPowershellSerializable)value));
				}
			}

			return dict;
		}

		private string GetPowershellObjectNotation(IPowershellSerializable powershellSerializable)
		{
			var psSerializer = new PowershellSerializer();
			// Wraps the serialized members in a hashtable literal @{ ... }.
			var str = string.Format("@{{\n{0}}}", psSerializer.Serialize(powershellSerializable));
			
			return str;
		}

		protected virtual void AddParamDefParams(ParameterValues paramValues, Dictionary<string, string> sParams)
		{
			foreach (var p in paramValues.Values)
			{
				var pName = p.Name;
				var val = p.Value;

				// Type names are matched case-sensitively. An unknown type throws, and so does a
				// Boolean value that bool.Parse rejects.
				switch (p.Type)
				{
					case "String":
					case "SecureString":
						AddIfNotExists(sParams, pName, VSer.GetStringValue(val, pName));
						break;

					case "Number":
						AddIfNotExists(sParams, pName, VSer.GetNumberValue(val));
						break;

					case "StringArray":
						// A null list adds no entry, so its @(Name) token stays in the script
						// unreplaced.
						if (val == null)
						{
							continue;
						}

						// Only fully empty entries are dropped: "a,,b" gives two items, each
						// passed through TrimFirstAndLastQuotes, serialized and joined inside
						// @(...).
						var strArray = val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						var strList = new List<string>();

						foreach (var s in strArray)
						{
							var trimmedStr = InputTextSanitizer.TrimFirstAndLastQuotes(s);

							strList.Add(trimmedStr);
						}

						var strResult = string.Join(",", strList.Select(s => VSer.GetStringValue(s, pName)));

						AddIfNotExists(sParams, pName, "@(" + strResult + ")");
						break;

					case "Boolean":
						AddIfNotExists(sParams, pName, VSer.GetStringValue(bool.Parse(val)));
						break;

					case "Network":
					case "Option":
						AddIfNotExists(sParams, pName, VSer.GetStringValue(val, pName));
						break;

					default:
						throw new Exception("Unrecognized Parameter Type: " + p.Type);
				}
			}
		}

		private static void AddIfNotExists(Dictionary<string, string> sParams, string pName, string v)
		{
			// The first value added for a name wins. The lowercase check catches only earlier
			// all-lowercase keys: an existing "vmname" blocks "VmName", but an existing "VmName"
			// does not block "vmName".
			if (!sParams.ContainsKey(pName) && !sParams.ContainsKey(pName.ToLower()))
			{
				sParams.Add(pName, v);
			}
		}

		protected internal Dictionary<string, string> GetEmptyScriptParams()
		{
			return new Dictionary<string, string>();
		}

		/// <summary>
		/// A subclass hook whose output follows the script lines; by default it adds nothing.
		/// </summary>
		protected virtual IEnumerable<string> GetAdditionalCommands()
		{
			return new string[0];
		}
	}
}
