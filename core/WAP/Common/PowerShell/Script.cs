/*
 * Builds a PowerShell script from a subclass's script text, runs it through a script client and
 * maps the returned objects to typed results. GetProcessedScript first collects parameters by
 * reflecting over the subclass's public properties and any ParameterValues collection. It then
 * optionally writes a `$param` hashtable, expands asset placeholders from ScriptAssets, and
 * substitutes parameter and variable tokens in every remaining line. Values that are not inlined
 * go into ScriptVariables, which is handed to the client together with the script text. Because
 * ScriptVariables is filled as a side effect of building, Run must build the script before calling
 * the client, and entries from an earlier build on the same instance are kept.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Subclasses supply the raw lines through GetScriptText and a per-line hook through
    /// OnProcessScriptLine; their public instance properties become the script's parameters.
    /// </summary>
    public abstract class Script
    {
        /// <summary>
        /// Property names and ParameterValues entry names found in this list, compared
        /// case-insensitively, are skipped when parameters are collected.
        /// </summary>
        private string[] ParamsToExcludeKeys = new[] { "Password", "serverId" };
        /// <summary>
        /// Both dictionaries compare keys case-insensitively, so asset or variable names that
        /// differ only in case refer to the same entry.
        /// </summary>
        protected Script()
        {
            this.ParamsToSplitValidation = new List<string>();
            this.ScriptAssets = new Dictionary<string, string>
                (StringComparer.InvariantCultureIgnoreCase);
            this.ScriptVariables = new Dictionary<string, object>
                (StringComparer.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Shared by every instance; GetScriptParams and AddParamDefParams use it to turn property
        /// and parameter values into PowerShell expression text.
        /// </summary>
        private static readonly PowershellValueSerializer PowershellSerializer =
            new PowershellValueSerializer();
        /// <summary>
        /// Written as `$scriptFileName` at the top of the generated script and passed to the client
        /// as the script's name.
        /// </summary>
        public virtual string ScriptFileName
        {
            get
            {
                return "Script.ps1";
            }
        }
        protected internal List<string> ParamsToSplitValidation { get; set; }
        /// <summary>
        /// Maps an asset key to multi-line text; a script line made only of AssetPrefix, the key
        /// and AssetSuffix is replaced by that text's lines.
        /// </summary>
        protected Dictionary<string, string> ScriptAssets { get; set; }
        /// <summary>
        /// Filled by the two-argument PprocessScriptParameter, passed to the client alongside the
        /// script, and referenced from lines through VariableFormat instead of being inlined.
        /// </summary>
        protected Dictionary<string, object> ScriptVariables { get; set; }
        /// <summary>
        /// When true, ProcessScripts emits a `$param` hashtable seeded with `$ServerInfo` and one
        /// assignment per collected parameter.
        /// </summary>
        protected internal bool IsAutoGenerateParamVariables { get; set; }
        /// <summary>
        /// Returning null makes GetProcessedScript return null, and Run then returns an empty list
        /// without calling the client.
        /// </summary>
        protected abstract IEnumerable<string> GetScriptText();
        /// <summary>
        /// Runs on each line before any token substitution in RenderScriptLine.
        /// </summary>
        protected abstract string OnProcessScriptLine(string script);
        /// <summary>
        /// The script is built before the client call so that ScriptVariables already holds every
        /// variable the build produced. A null script yields an empty list, while a null result
        /// from the client yields null from GetResults.
        /// </summary>
        public virtual List<T> Run<T>(
            IScriptClient client,
            CancellationTokenSource cancellationTokenSource = null)
            where T : class, new()
        {
            string script = this.GetProcessedScript();
            if (script != null)
            {
                return GetResults<T>(
                    client.RunScript(script, this.ScriptFileName, cancellationTokenSource, this.ScriptVariables));
            }
            return new List<T>();
        }
        /// <summary>
        /// Works in two modes. When T is ScriptResult&lt;string&gt;, the text of every non-null
        /// object is collected into a single successful result; otherwise only objects with a
        /// non-null MessageDetails property are parsed, and the rest are dropped. Example: three
        /// objects, one lacking MessageDetails, give a list of two. Null input returns null; empty
        /// input returns an empty list, or one result with an empty message in ScriptResult mode.
        /// </summary>
        public static List<T> GetResults<T>(
            Collection<PSObject> psResults)
            where T : class, new()
        {
            if (psResults == null)
            {
                return null;
            }
            var results = new List<T>();
            var isScriptResult =
                typeof(T) == typeof(ScriptResult<string>);
            var sb = new StringBuilder();
            foreach (var psObj in psResults)
            {
                if (psObj != null)
                {
                    if (isScriptResult)
                    {
                        sb.AppendLine(psObj.ToString());
                    }
                    else
                    {
                        // Property lookup by exact, case-sensitive name.
                        var psMessageDetails = psObj
                            .Properties.FirstOrDefault(c => c.Name == "MessageDetails");
                        if (psMessageDetails != null &&
                            psMessageDetails.Value != null)
                        {
                            var res = Get<T>(psObj);
                            results.Add(res);
                        }
                    }
                }
            }
            if (isScriptResult)
            {
                // The `as T` cast cannot yield null here, because isScriptResult has established
                // that T is ScriptResult<string>.
                results.Add(new ScriptResult<string>
                {
                    IsSuccess = true,
                    Details =
                        string.Join(Environment.NewLine, sb),
                    Message = sb.ToString()
                } as T);
            }
            return results;
        }
        /// <summary>
        /// Passes the runtime type to PSObjectParser; the result is null if the parser returns
        /// something that is not a T.
        /// </summary>
        public static T Get<T>(PSObject obj)
            where T : class,new()
        {
            return PSObjectParser.Get(typeof(T), obj) as T;
        }
        /// <summary>
        /// Parameters are collected before rendering because RenderScriptLine substitutes tokens
        /// from them; the rendered lines are joined with Environment.NewLine.
        /// </summary>
        public string GetProcessedScript()
        {
            var scriptletParams = GetScriptParams();
            var processedScripts = ProcessScripts(scriptletParams);
            if (processedScripts == null)
            {
                return null;
            }
            return string.Join(Environment.NewLine, processedScripts);
        }
        /// <summary>
        /// Output order: the `$scriptFileName` line, the optional `$param` block, the filtered and
        /// rendered script lines, then GetAdditionalCommands. Null is returned only when
        /// GetScriptText yields null, and in that case the lines already built are discarded.
        /// </summary>
        protected virtual List<string> ProcessScripts(
            Dictionary<string, string> scriptletParams)
        {
            var processedScripts = new List<string>();
            processedScripts.Add(
                $"$scriptFileName = \"{this.ScriptFileName}\"");
            if (this.IsAutoGenerateParamVariables)
            {
                processedScripts.Add(
                    "if($ServerInfo) {$param = @{\"ServerInfo\" = $ServerInfo}}");
                // Keys containing "password" or "secure", and keys starting with
                // PSDefaultParameterValues, are stored in ScriptVariables with outer quotes
                // stripped instead of being written as a `$param` assignment.
                foreach (var item in scriptletParams)
                {
                    if (item.Key.ToLower().Contains("password") ||
                        item.Key.ToLower().Contains("secure") ||
                        item.Key.StartsWith("PSDefaultParameterValues", StringComparison.OrdinalIgnoreCase))
                    {
                        this.PprocessScriptParameter(item.Key, item.Value);
                    }
                    else
                    {
                        // The value is already PowerShell expression text produced by the
                        // serializer, so it is appended unquoted.
                        var paramLine = CommonStrings.NewLine + "$param[\"" +
                                        item.Key + "\"]=" + item.Value;
                        processedScripts.Add(paramLine);
                    }
                }
                if (this.ScriptVariables != null)
                {
                    foreach (var item in this.ScriptVariables)
                    {
                        var paramLine = CommonStrings.NewLine + "$param[\"" +
                                        item.Key + "\"]";
                        processedScripts.Add(paramLine);
                    }
                }
            }
            var scriptLines = this.GetScriptText();
            // Asset text is split into lines once per build; lookups by key are case-insensitive.
            var scriptAssetLines =
                this.GetScriptAssetLines(this.ScriptAssets);
            if (scriptLines != null)
            {
                foreach (var originalScriptLine in scriptLines)
                {
                    // Comment lines and lines starting with Import-Module, ImportSystemModules or
                    // `if($ServerInfo)` are dropped. The checks are case-sensitive prefix tests on
                    // the untrimmed line, so an indented line of this kind is kept.
                    if (!originalScriptLine.StartsWith("#") &&
                        !originalScriptLine.StartsWith("Import-Module") &&
                        !originalScriptLine.StartsWith("ImportSystemModules") &&
                        !originalScriptLine.StartsWith("if($ServerInfo)"))
                    {
                        var isOptional = false;
                        var trimmedScript = originalScriptLine.Trim();
                        // A placeholder must be the whole trimmed line. Example: a line holding
                        // AssetPrefix + "Setup" + AssetSuffix with an asset keyed "setup" emits
                        // each rendered asset line; with no matching key the line is rendered as
                        // ordinary text.
                        if (trimmedScript.StartsWith(CommonStrings.AssetPrefix) &&
                            trimmedScript.EndsWith(CommonStrings.AssetSuffix))
                        {
                            // Replace removes every occurrence of the prefix and suffix, not only
                            // those at the ends.
                            var scriptKey = trimmedScript
                                .Replace(CommonStrings.AssetPrefix, string.Empty)
                                .Replace(CommonStrings.AssetSuffix, string.Empty);
                            if (scriptAssetLines.ContainsKey(scriptKey))
                            {
                                foreach (var originalAssetScriptLine in scriptAssetLines[scriptKey])
                                {
                                    processedScripts.AddRange(this.RenderScriptLine(
                                            scriptletParams,
                                            this.ScriptVariables,
                                            originalAssetScriptLine));
                                }
                                // Marks the placeholder as expanded so the placeholder line itself
                                // is not emitted as well.
                                isOptional = true;
                            }
                        }
                        if (!isOptional)
                        {
                            var renderedScriptLine =
                                this.RenderScriptLine(scriptletParams, this.ScriptVariables,
                                    originalScriptLine);
                            processedScripts.AddRange(renderedScriptLine);
                        }
                    }
                }
                // Appended after all script lines without passing through RenderScriptLine.
                processedScripts.AddRange(this.GetAdditionalCommands());
                return processedScripts;
            }
            return null;
        }
        /// <summary>
        /// Each parameter token (ScriptTokenFormat applied to the key) is replaced by the
        /// parameter's value, and each variable token by a VariableFormat reference. Matching is a
        /// case-insensitive regex, so "{Name}"-style tokens match regardless of case. The result is
        /// a list because a line can expand into more than one line.
        /// </summary>
        private IEnumerable<string> RenderScriptLine(
            Dictionary<string, string> scriptletParams, Dictionary<string, object> scriptletVariables,
            string originalScriptLine)
        {
            var updatedScriptLine = this.OnProcessScriptLine(originalScriptLine);
            foreach (var item in scriptletParams)
            {
                // For a PSDefaultParameterValues key, the token built from the shortened key is
                // removed from the line, and two lines are returned: one adding that token to
                // `$PSDefaultParameterValues`, then the updated line.
                if (item.Key.StartsWith("PSDefaultParameterValues", StringComparison.OrdinalIgnoreCase))
                {
                    var baseToken = string.Format(CommonStrings.ScriptTokenFormat, item.Key.Substring(7));
                    updatedScriptLine = Regex.Replace(updatedScriptLine,
                        baseToken,
                        string.Empty, RegexOptions.IgnoreCase);
                    return new List<string> { $"$PSDefaultParameterValues += @{{ {baseToken} }}", updatedScriptLine };
                }
                else
                {
                    var scriptToken = string.Format(CommonStrings.ScriptTokenFormat, item.Key);
                    // Newlines in the value are escaped so that a multi-line value stays inside
                    // the single rendered line.
                    var replacement = item.Value.Replace(CommonStrings.NewLine, CommonStrings.EscapedNewLine);
                    updatedScriptLine = Regex.Replace(updatedScriptLine,
                        scriptToken,
                        replacement, RegexOptions.IgnoreCase);
                }

            }

            // Variable tokens become references to variables the client receives separately, so
            // their values never appear in the script text.
            foreach (var item in scriptletVariables)
            {
                var find = string.Format(CommonStrings.ScriptTokenFormat, item.Key);
                var replacement = string.Format(CommonStrings.VariableFormat, item.Key);
                updatedScriptLine = Regex.Replace(updatedScriptLine,
                    find, replacement, RegexOptions.IgnoreCase);
            }

            return new List<string>() { updatedScriptLine };
        }

        /// <summary>
        /// Splits each asset into lines with StringReader, which accepts \r\n, \n and \r endings. A
        /// null dictionary gives an empty result, and a null value gives its key an empty list, so
        /// that placeholder expands to nothing. If keys collide case-insensitively, the first one
        /// enumerated wins.
        /// </summary>
        public Dictionary<string, List<string>> GetScriptAssetLines(Dictionary<string, string>
            scriptAssets)
        {
            var scriptAssetLines = new Dictionary<string, List<string>>
                (StringComparer.InvariantCultureIgnoreCase);
            if (scriptAssets == null)
            {
                return scriptAssetLines;
            }
            foreach (var item in scriptAssets)
            {
                if (!scriptAssetLines.ContainsKey(item.Key))
                {
                    scriptAssetLines.Add(item.Key, new List<string>());
                    if (item.Value != null)
                    {
                        using (var reader = new StringReader(item.Value))
                        {
                            while (true)
                            {
                                var line = reader.ReadLine();
                                if (line == null)
                                {
                                    break;
                                }
                                scriptAssetLines[item.Key].Add(line);
                            }
                        }
                    }
                }
            }
            return scriptAssetLines;
        }
        
        /// <summary>
        /// Reads the public instance properties of the runtime type, including public ones declared
        /// on this class. Each value is tried in turn with the serializer, then as ParameterValues,
        /// then as IPowershellSerializable; properties that fit none of these are ignored. The
        /// result dictionary is case-sensitive, and duplicates are handled by
        /// PprocessScriptParameter.
        /// </summary>
        protected virtual Dictionary<string, string> GetScriptParams()
        {
            var sParams = new Dictionary<string, string>();
            var propertyInfos = this.GetType()
                .GetProperties(
                    BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.Public);
            foreach (var prop in propertyInfos)
            {
                var propName = prop.Name;
                if (this.ParamsToExcludeKeys.Contains(propName, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }
                var propType = prop.PropertyType;
                var propValue = prop.GetValue(this);
                // When the serializer reports the value as unsafe, the key is wrapped in
                // ScriptSpecialTokenFormat before it is stored.
                var result = PowershellSerializer.TrySerializeType(propType, propName, propValue);
                if (result.IsSuccess)
                {
                    PprocessScriptParameter(sParams, propName, result.Value, result.IsUnSafe);
                    continue;
                }
                if (prop.PropertyType == typeof(ParameterValues))
                {
                    this.AddParamDefParams((ParameterValues)propValue, sParams);
                    continue;
                }
                if (typeof(IPowershellSerializable).IsAssignableFrom(prop.PropertyType))
                {
                    // The value becomes a PowerShell expression that calls
                    // PowershellSerializer.Deserialize on the serialized text when the script
                    // runs.
                    PprocessScriptParameter(sParams, propName, this.GetSPowershellSerializableableValue((IPowershellSerializable)propValue), false);
                    continue;
                }
            }
            return sParams;
        }
        private string GetSPowershellSerializableableValue(IPowershellSerializable psSchedule)
        {
            var serializer = new PowershellSerializer();
            return string.Format("[SelbeLix.WAP.Common.PowerShell.PowershellSerializer]::Deserialize('{0}')", serializer.Serialize(psSchedule));
        }
        /// <summary>
        /// Dispatches on the case-sensitive param.Type string. TEXT always goes to ScriptVariables,
        /// while NUMBER, BOOL and TEXT_ARRAY are inlined. URL, URL_WITH_CONTENTS, CSR and unknown
        /// types go to ScriptVariables when GetStringValue flags save-to-file and are inlined
        /// otherwise. Empty values are dropped on every route.
        /// </summary>
        protected virtual void AddParamDefParams(
            ParameterValues paramValues,
            Dictionary<string, string> sParams)
        {
            foreach (var param in paramValues.Values)
            {
                var keyName = param.Name;
                if (this.ParamsToExcludeKeys.Contains(keyName, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }
                var inputValue = param.Value;
                var isSaveToFile = false;
                switch (param.Type)
                {
                    case "TEXT":
                        var updatedInputValue = PowershellSerializer.GetStringValue(inputValue, keyName, out isSaveToFile);
                        this.PprocessScriptParameter(keyName, updatedInputValue);
                        continue;
                    case "NUMBER":
                        PprocessScriptParameter(sParams, keyName,
                            PowershellSerializer.GetNumberValue(inputValue), false);
                        continue;
                    case "TEXT_ARRAY":
                        if (inputValue == null)
                        {
                            continue;
                        }
                        // Splitting on commas drops empty pieces, so "a,,b" gives two items;
                        // commas inside quoted items also split. Surrounding quotes are trimmed
                        // before escaping, and items flagged save-to-file are left out of the
                        // array.
                        var elements = inputValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        var escapedItems = new List<string>();
                        foreach (var e in elements)
                        {
                            var innerValue = InputTextSanitizer.TrimFirstAndLastQuotes(e);
                            var escapedItem = PowershellSerializer.GetStringValue(innerValue, keyName, out isSaveToFile);
                            if (!isSaveToFile)
                            {
                                escapedItems.Add(escapedItem);
                            }
                        }
                        // Even when every item is dropped, the array expression is non-empty text,
                        // so the parameter is still added.
                        var array = string.Join(",", escapedItems);
                        PprocessScriptParameter(sParams, keyName,
                            CommonStrings.ScriptSpecialTokenArrayFormat + array + CommonStrings.ScriptSpecialTokenClosingArrayFormat, false);
                        continue;
                    case "BOOL":
                        // A null or unparsable value is treated as false; bool.TryParse accepts
                        // "true" or "false" in any case, with surrounding whitespace.
                        bool value;
                        if (!bool.TryParse(inputValue, out value))
                        {
                            value = false;
                        }
                        PprocessScriptParameter(sParams, keyName,
                            PowershellSerializer.GetStringValue(value), false);
                        continue;
                    // Values flagged save-to-file go to ScriptVariables, and others are inlined;
                    // URL and the default case follow the same rule.
                    case "URL_WITH_CONTENTS":
                    case "CSR":
                        var preProcessValue = PowershellSerializer.GetStringValue(inputValue, keyName, out isSaveToFile);
                        if (isSaveToFile)
                        {
                            this.PprocessScriptParameter(keyName, preProcessValue);
                            continue;
                        }
                        PprocessScriptParameter(sParams, keyName, preProcessValue, isSaveToFile);
                        continue;
                    case "URL":
                        var updatedValue =
                            PowershellSerializer.GetStringValue(inputValue, keyName, out isSaveToFile);
                        if (isSaveToFile)
                        {
                            this.PprocessScriptParameter(keyName, updatedValue);
                            continue;
                        }
                        PprocessScriptParameter(sParams, keyName, updatedValue, isSaveToFile);
                        continue;
                    default:
                        var defaultUpdatedValue = PowershellSerializer.GetStringValue(inputValue, keyName, out isSaveToFile);
                        if (isSaveToFile)
                        {
                            this.PprocessScriptParameter(keyName, defaultUpdatedValue);
                        }
                        else
                        {
                            PprocessScriptParameter(sParams, keyName, defaultUpdatedValue, isSaveToFile);
                        }
                        continue;
                }
            }
        }
        /// <summary>
        /// Unsafe keys are wrapped first. An entry is skipped when its value is null or empty, or
        /// when the key already exists exactly or in lowercase form, so the first value wins.
        /// Example: an existing "name" blocks a later "Name", but an existing "Name" does not block
        /// "name".
        /// </summary>
        private static void PprocessScriptParameter(Dictionary<string, string> sParams, string keyName, string value, bool isUnSafe)
        {
            if (isUnSafe)
            {
                keyName = string.Format(CommonStrings.ScriptSpecialTokenFormat, keyName);
            }
            if (!sParams.ContainsKey(keyName) && !sParams.ContainsKey(keyName.ToLower()) && !string.IsNullOrEmpty(value))
            {
                sParams.Add(keyName, value);
            }
        }
        /// <summary>
        /// ScriptVariables ignores case, so a key already present in any case is kept. Null, empty
        /// and NullString values (compared case-insensitively) are skipped, and outer quotes are
        /// stripped before the value is stored.
        /// </summary>
        private void PprocessScriptParameter(string keyName, string value)
        {
            if (!this.ScriptVariables.ContainsKey(keyName) && !string.IsNullOrEmpty(value) &&
                !CommonStrings.NullString.Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                value = PprocessScriptParameter(value);
                this.ScriptVariables.Add(keyName, value);
            }
        }
        /// <summary>
        /// Removes at most one StringQuote from each end, then at most one DoubleQuote from each
        /// end. Each end is checked on its own, so a quote on only one side is removed too; a value
        /// that is a single quote character becomes empty.
        /// </summary>
        private static string PprocessScriptParameter(string value)
        {
            if (value.StartsWith(CommonStrings.StringQuote))
            {
                value = value.Remove(0, 1);
            }

            if (value.EndsWith(CommonStrings.StringQuote))
            {
                value = value.Remove(value.Length - 1, 1);
            }
            if (value.StartsWith(CommonStrings.DoubleQuote))
            {
                value = value.Remove(0, 1);
            }

            if (value.EndsWith(CommonStrings.DoubleQuote))
            {
                value = value.Remove(value.Length - 1, 1);
            }
            return value;
        }

        /// <summary>
        /// Returns a new, empty, case-sensitive dictionary on every call.
        /// </summary>
        protected internal Dictionary<string, string> GetEmptyScriptParams()
        {
            return new Dictionary<string, string>();
        }
        /// <summary>
        /// Adds nothing by default; lines returned by an override are appended verbatim after the
        /// rendered script.
        /// </summary>
        protected virtual IEnumerable<string> GetAdditionalCommands()
        {
            return new List<string>();
        }
    }
}
