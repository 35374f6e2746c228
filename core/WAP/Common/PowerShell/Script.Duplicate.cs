/*
 * Builds PowerShell script text from a subclass's own public properties and script lines, runs it
 * through an IScriptClient, and turns the result objects into typed lists. GetProcessedScript
 * first turns properties into a dictionary of names and PowerShell text via GetScriptParams.
 * ProcessScripts then emits a header, optional $name = value assignments, the subclass lines with
 * their @(name) tokens replaced, and any additional commands, all joined by newlines. Run passes
 * that text to the client and keeps only result objects with a non-null IsSuccess property, the
 * shape of ScriptResult. Subclasses supply GetScriptText and OnProcessScriptLine and may override
 * the parameter and processing steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Reflection;

namespace SelbeLix.WAP.Common.PowerShell
{
    //This is a superclass: A script of a certain purpose should inherit a subclass to specify 
    //the type of parameters required or desired by the specific type of script.
    //
    // There are specific things Scripts need: Such as a method that will
    // retrieve an object from executed script (see below: GetResults );
    //
    // Public properties of the descendant classes are converted to a dictionary of script parameters in 'GetScriptParams'

    // Notes: 
    // This is a General Purpose Class.
    //
    public abstract class Script
    {
        /// <summary>
        /// Static, so one serializer instance is shared by every Script instance and every thread.
        /// </summary>
        static private PowershellValueSerializer VSer = new PowershellValueSerializer();

        protected abstract IEnumerable<string> GetScriptText();

        protected abstract string OnProcessScriptLine(string script);

        public virtual string ScriptFileName
        {
            get { return "Unknown"; }
        }

        protected internal List<string> ParamsToSplitValidation { get; set; }

        protected Script()
        {
            ParamsToSplitValidation = new List<string>();
        }


        /// <summary>
        /// Defaults to false, so unless a subclass sets it, no $name = value lines are emitted.
        /// </summary>
        protected internal bool IsAutoGenerateParamVariables { get; set; }

        // Internally Consumed Script
        public virtual List<T> Run<T>(IScriptClient client) where T : class, new()
        {
            // A null text means GetScriptText returned null; then the client is never called and
            // an empty list is returned.
            string scriptText = GetProcessedScript();
            if (scriptText != null)
            {
                Collection<PSObject> psResults = client.RunScript(scriptText, null);
                return GetResults<T>(psResults);
            }

            return new List<T>();
        }

        public static List<T> GetResults<T>(Collection<PSObject> psResults) where T : class, new()
        {
            // Only objects that carry a non-null "IsSuccess" property are converted to type T.
            var results = new List<T>();
            foreach (var psResult in psResults)
            {
                if (psResult == null) continue;
                // Names are compared case-sensitively, so an object whose property is spelled
                // isSuccess does not match and is dropped.
                var isSuccessProperty =
                    psResult.Properties.FirstOrDefault( p => p.Name == "IsSuccess" );
                if ( (isSuccessProperty != null) && (isSuccessProperty.Value != null)  )
                {
                    // Found an object with IsSuccess property. Serialize to 
                    // type T and capture results
					
                    var psResultT = Get<T>( psResult );
                    results.Add( psResultT );
                }
            }
            return results;
        }

        public static T Get<T>(PSObject obj) where T : class, new()
        {
            Type type = typeof( T );
			var obj_ = PSObjectParser.Get( type, obj );
            // The as cast yields null when PSObjectParser.Get returns something other than T, so
            // GetResults can add null entries.
            return obj_ as T;
        }

        public string GetProcessedScript()
        {
            // Get all parameters as powershell objects
            Dictionary<string, string> scriptParams = GetScriptParams();

            // Process the Scripts
            var scriptsToExecute = ProcessScripts(scriptParams);
            if (scriptsToExecute == null) return null;
            return string.Join(Environment.NewLine, scriptsToExecute);
        }

        protected virtual List<string> ProcessScripts(Dictionary<string, string> scriptletParams)
        {
            List<string> scriptLinesToExecute = new List<string>();
            scriptLinesToExecute.Add(string.Format("<#  VConnect ScriptName: {0}  #>", ScriptFileName));

            // Need to generate Auto Variables ?
            if (IsAutoGenerateParamVariables)
            {
                // Generate '$<KEY> = <VAL>' statements
                scriptLinesToExecute.Add("#   Auto Generated Variables from Param List");
                foreach (var scriptletparam in scriptletParams)
                {
                    // Values go in verbatim, so they must already be PowerShell expressions, as
                    // built in GetScriptParams; keys are not checked as variable names.
                    string statement = "$" + scriptletparam.Key + " = " + scriptletparam.Value;
                    scriptLinesToExecute.Add(statement);
                }
            }

            // Embedded Text Replacement
            // Descendent Classes can invoke the embedded text withint the ScriptLines 
            // returned by this method in the following fashion

            // @(<key>)
            //
            // Where 
            //     <key> is as specified in the generated sParams list.
            // 
            // E.g. @(PROXY-CONNECTION-INFO) Gets replaced with the value of the 'sParams' dictionary entry, where
            //      value  'Key' = "PROXY-CONNECTION-INFO"
            //
            // This allows the embedded powershell scripts to process a single (or any) powershell data type -as a single line of powershell text

            IEnumerable<string> scriptLines = GetScriptText();
            if (scriptLines != null)
            {
                foreach ( var sl in scriptLines )
                {
                    // Only lines whose very first characters are //, *, -- or # are dropped, so an
                    // indented comment line still reaches OnProcessScriptLine.
                    if ( sl.StartsWith("//") || sl.StartsWith("*") | sl.StartsWith("--") | sl.StartsWith("#"))
                        continue;

                    var psLine = OnProcessScriptLine( sl );
                    // Every dictionary entry is tried on every line. With an entry Name whose
                    // value is 'srv1', the line Get-Item @(Name) becomes Get-Item 'srv1', while a
                    // token with no matching key stays in the text unchanged.
                    foreach (var sParamItem in scriptletParams)
                    {
                        psLine = psLine.Replace( "@(" + sParamItem.Key + ")", sParamItem.Value );
                    }
                    scriptLinesToExecute.Add(psLine);
                }
                // Additional commands are appended after substitution, so @(key) tokens inside
                // them are not replaced.
                scriptLinesToExecute.AddRange( GetAdditionalCommands() );
                return scriptLinesToExecute;
            }
            else return null;
        }

        /// <summary>
        /// This method converts all public accessable properties in descendant objects into sParams (scriptlet params) and returns
        /// them as a string dictionary. These are then passed to the logic for processing the script, and building an powershell
        /// invokable script string. 
        /// 
        /// Supported: ParameterValues type and its child ParamDefs
        /// </summary>
        /// <returns></returns>
        protected internal virtual Dictionary<string, string> GetScriptParams()
        {
            var sParams = new Dictionary<string, string>();

            // Notes: 
            // We need to also copy in the ParamValues object list (from the ParameterValues.Values property)
            // We also need to take into account the powershell serialization format:
            // Can be found at : http://technet.microsoft.com/en-us/library/hh849899.aspx

            PropertyInfo[] typeInfo = GetType().GetProperties( BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty );
            // Each public instance property is tried against three cases, in order. The first is a
            // type the shared value serializer handles; the second is ParameterValues, whose
            // entries become separate parameters; the third is IPowershellSerializable, written as
            // a hashtable literal. A property that matches none of them is left out.
            foreach (var pi in typeInfo)
            {
                string name = pi.Name;
                var type = pi.PropertyType;
                // Read through reflection, so a getter that throws aborts the whole
                // GetScriptParams call.
                object value = pi.GetValue(this);
                string strValue;

                // Is this one of the fundamental serializable properties ?
                if ( VSer.TrySerializeType( type, name, value, out strValue ))
                    AddIfNotExists(sParams, name, strValue);

                // Is this ParameterValues property?
                else if (pi.PropertyType == typeof (ParameterValues))
                    AddParamDefParams((ParameterValues) value, sParams);

                // Is this a PowershellSerializable entity?
                else if ( typeof( IPowershellSerializable ).IsAssignableFrom( pi.PropertyType ) )
                {
                    AddIfNotExists( sParams, name, GetPowershellObjectNotation( (IPowershellSerializable) value ) );
                }
            }

            return sParams;
        }

        private string GetPowershellObjectNotation(IPowershellSerializable powershellSerializable)
        {
            PowershellSerializer serializer = new PowershellSerializer();
            var hashText = serializer.Serialize( powershellSerializable);
            // The doubled braces are escapes. For serializer output "A = 1" plus a newline, the
            // result is "@{", a newline, that text, then "}".
            string text = string.Format( "@{{\n{0}}}", hashText );
            return text;
        }

        protected virtual void AddParamDefParams(ParameterValues paramValues, Dictionary<string, string> sParams)
        {
            // Convert all Param Values to the string representation required by the Power Shell Invocation Interface.

            foreach (var psov in paramValues.Values)
            {
                var psovStr = psov.Value;  // String Representation of Param Value

                string pName = psov.Name;
                // Each entry's Type selects the conversion. An unknown type throws and stops the
                // whole parameter build, so no script text is produced.
                switch ( psov.Type )
                {
                    case "String":
                    // SecureString values get the same GetStringValue conversion as String ones
                    // here.
                    case "SecureString":
                        AddIfNotExists( sParams, pName, VSer.GetStringValue( psovStr, pName ) );
                        break;
                    case "Number":
                        AddIfNotExists( sParams, pName, VSer.GetNumberValue( psovStr ) );
                        break;
                    case "StringArray":
                        {
                            // There is special handling for string[] clear string arrays. 
                            // These are comma delimited lists of values e.g. "Hi,Hello,Howdy,Ciao"
                            // The result is a powershell array expression: @("Hi","Hello","Howdy","Ciao")
                            string[] strValues = null;
                            string strValue = psovStr;
                            // A null value adds no entry at all, so any @(name) token for this
                            // parameter stays unreplaced in the script.
                            if (strValue == null)
                                break;

                            // One or more values exist
                            strValues = strValue.Split( new char[] { ',' } , StringSplitOptions.RemoveEmptyEntries );

                            // Convert the items to strings

                            var items = new List<string>();
                            foreach (var s in strValues)
                            {
                                var s_ = InputTextSanitizer.TrimFirstAndLastQuotes(s);
                                items.Add(s_);
                            }
                            var argumentList = string.Join(",", items.Select(s => VSer.GetStringValue(s, pName)));  // Join the strings to create the argument list
                            AddIfNotExists(sParams, pName, "@(" + argumentList + ")");

                            break;
                        }
                    case "Boolean":
                        // Boolean parameters need to be converted to Clear Text String as per PowerShell Spec.
                        AddIfNotExists( sParams, pName, VSer.GetStringValue( Boolean.Parse( psovStr ) ) );
                        break;
                    case "Option":
                        AddIfNotExists( sParams, pName, VSer.GetStringValue( psovStr, pName ) );
                        break;
                    default:
                        throw new Exception( "Unrecognized Parameter Type: " + psov.Type );
                }
            }
        }

        // WARNING!: This function mutates the 'sParams' dictionary; by adding new values in the event 
        // that given key does not already exist!

        // A parameter is not added when either 'pName' or 'pName.ToLower()' is already present in the dictionary.

        private static void AddIfNotExists(Dictionary<string, string> sParams, string pName, string v)
        {
            // The first value stored under a name wins. With key name already present, adding Name
            // is skipped through the lower-case check. With Name present, adding name matches
            // neither check and is added.
            if (!sParams.ContainsKey( pName ) && !sParams.ContainsKey( pName.ToLower() ) )
                sParams.Add( pName, v );
        }

        protected internal Dictionary<string, string> GetEmptyScriptParams()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Adds nothing by default; overrides can append commands that run after the script lines.
        /// </summary>
        protected virtual IEnumerable<string> GetAdditionalCommands()
        {
            return new string[0];
        }
    }
}
