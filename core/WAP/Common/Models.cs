/*
 * Defines parameter metadata as a tree: ParamDef, then Section, then Category, then Parameter,
 * along with option, value and input types. ParamDef flattens this tree into a case-insensitive
 * dictionary or into a ParametersList of copies, and those copies are built by Parameter's copy
 * constructor through Update. ObjectParser uses reflection to move property values to and from
 * string dictionaries, covering only public instance properties that have both accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections;
using System.Collections.Specialized;

namespace SelbeLix.WAP.Common
{
    #region Step 1

    /// <summary>
    /// Sections starts as an empty list, so the flattening loops need no null check unless it is
    /// replaced.
    /// </summary>
    public class ParamDef
    {
        public ParamDef()
        {
            Sections = new List<Section>();
        }

        public ParamDef(string name, string label = null, string desc = null) : this()
        {
            Name = name;
            Label = label;
            Description = desc;
        }

        public string Name { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public bool AllowNewSections { get; set; }
        public bool IsHidden { get; set; }
        public List<Section> Sections { get; set; }

        /// <summary>
        /// Ignores sectionName and categoryName, rebuilds the whole dictionary on each call, and
        /// returns null when no name matches ignoring case.
        /// </summary>
        public Parameter GetParam(string paramName, string sectionName = null, string categoryName = null)
        {
            Parameter p = null;
            var paramsDict = GetParamsDict();

            if (paramsDict.ContainsKey(paramName))
            {
                p = paramsDict[paramName];
            }

            return p;
        }

        /// <summary>
        /// Keys are unique ignoring case, so the list holds at most one element; the section and
        /// category arguments are unused.
        /// </summary>
        public List<Parameter> GetParamsList(string paramName, string sectionName = null, string categoryName = null)
        {
            return GetParamsDict().Where(x => x.Key.Equals(paramName, StringComparison.InvariantCultureIgnoreCase)).Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two parameters anywhere in the tree share a
        /// name ignoring case (for example "AdminUser" and "adminuser" in different sections), and
        /// it throws ArgumentNullException for a null Name.
        /// </summary>
        public Dictionary<string,Parameter> GetParamsDict()
        {
            var paramsDict = new Dictionary<string, Parameter>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var s in Sections)
            {
                foreach (var c in s.Categories)
                {
                    foreach (var p in c.Parameters)
                    {
                        paramsDict.Add(p.Name, p);
                    }
                }
            }

            return paramsDict;
        }

        /// <summary>
        /// Each parameter goes through ParametersList.Add, which stores a new Parameter filled by
        /// Update, not the original object.
        /// </summary>
        public ParametersList GetParametersList()
        {
            var parameterList = new ParametersList();
            foreach (var s in Sections)
            {
                foreach (var c in s.Categories)
                {
                    foreach (var p in c.Parameters)
                    {
                        parameterList.Add(p);
                    }
                }
            }
            return parameterList;
        }

    }

    public class Parameter
    {
        #region Constants

        //Parameter Types
        public const string StringType = "String";
        public const string MultiLineString = "MultiLineString";
        public const string SecureStringType = "SecureString";
        public const string StringArrayType = "StringArray";
        public const string NumberType = "Number";
        public const string BoolType = "Boolean";
        public const string OptionType = "Option";

        public const string NetworkType = "Network";
        public const string ArmObjectType = "ArmObject";
        public const string ArmSecureObjectType = "ArmSecureObject";
        public const string ArmArrayType = "ArmArray";
        public const string GroupType = "Group";

        #endregion

        /// <summary>
        /// Creates every nested object so that Update can write into them directly; IsConfigurable
        /// defaults to true.
        /// </summary>
        public Parameter()
        {
            this.Validation = new ValidationInfo();
            this.OptionValues = new List<OptionValue>();
            this.IsConfigurable = true;
            this.DataSourceOptions = new DataSourceOptions(false, null);
            this.ValidationOptions = new ValidationOptions(false, null);
        }

        /// <summary>
        /// Copies p through Update, then overwrites the copied DefaultValue with the given one.
        /// </summary>
        public Parameter(Parameter p, string defaultValue) : this(p)
        {
            this.DefaultValue = defaultValue;
        }

        public Parameter(Parameter p) : this()
        {
            this.Update(p);
        }

        /// <summary>
        /// Replaces the Validation made by the default constructor with one built from these
        /// arguments; Name, Type and the other fields stay unset.
        /// </summary>
        public Parameter(bool isRequired, string required = null, string range = null, string length = null) : this()
        {
            this.Validation = new ValidationInfo(isRequired, required, range, length);
            this.IsConfigurable = true;
        }

        /// <summary>
        /// Name of parameter
        /// E.g. AdminUserName
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Label to be used as parameter header text on UI
        /// E.g. "Admin User Name"
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Data Type of Parameter, is one of the standard parameter types.
        /// E.g. "String"
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Represents the Parameter format information and acceptable input values
        /// E.g. "It contains only letters, numbers, underscore(_), hyphen(-), and period(.), and its length should be between 8 to 50". 
        /// </summary>
        public string Description { get; set; }

        public string DefaultValue { get; set; }
        public List<OptionValue> OptionValues { get; set; }
        public bool IsConfigurable { get; set; }
        public ValidationInfo Validation { get; set; }
        public bool IsLinkedToParamSpec { get; set; }

        public bool IsHideConfirmSecureString { get; set; }

        public DataSourceOptions DataSourceOptions { get; set; }
        public ValidationOptions ValidationOptions { get; set; }

        public string SectionId { get; set; }
        public string CategoryId { get; set; }

        /// <summary>
        /// Assigns the scalar fields and creates new OptionValue objects, but it appends to
        /// OptionValues and to both RefreshedByParameters lists instead of clearing them, so
        /// calling it on a populated Parameter adds entries. p.OptionValues, p.Validation,
        /// p.DataSourceOptions and p.ValidationOptions are read without null checks.
        /// </summary>
        public void Update(Parameter p)
        {
            this.Name = p.Name;
            this.Type = p.Type;
            this.Label = p.Label;
            this.Description = p.Description;
            this.DefaultValue = p.DefaultValue;
            this.SectionId = p.SectionId;
            this.CategoryId = p.CategoryId;
            this.IsConfigurable = p.IsConfigurable;
            this.IsLinkedToParamSpec = p.IsLinkedToParamSpec;
            foreach(var ov in p.OptionValues)
            {
                this.OptionValues.Add(new OptionValue(ov.Key, ov.Value));
            }            
            this.Validation.Required = p.Validation.Required;
            // A null Messages on the source gives null texts here; the target's Messages object is
            // written into, so it has to exist already.
            this.Validation.Messages.Length = p.Validation.Messages?.Length;
            this.Validation.Messages.Range = p.Validation.Messages?.Range;
            this.Validation.Messages.Required = p.Validation.Messages?.Required;
            this.DataSourceOptions.IsUseScriptDataSource = p.DataSourceOptions.IsUseScriptDataSource;
            if (p.DataSourceOptions?.RefreshedByParameters != null)
            {
                this.DataSourceOptions.RefreshedByParameters.AddRange(p.DataSourceOptions?.RefreshedByParameters);
            }
            this.DataSourceOptions.ScriptPath = p.DataSourceOptions?.ScriptPath;
            this.ValidationOptions.IsValidateInput = p.ValidationOptions.IsValidateInput;
            if (p.ValidationOptions.RefreshedByParameters != null)
            {
                this.ValidationOptions.RefreshedByParameters.AddRange(p.ValidationOptions?.RefreshedByParameters);
            }
            this.ValidationOptions.ScriptPath = p.ValidationOptions?.ScriptPath;
        }
    }
    #endregion

    #region Sub-types used in ParamDef and Step 3
    public class ParamVal : IParamVal
    {
        public ParamVal()
        {

        }
        public ParamVal(string name, string value, string type)
        {
            this.Name = name;
            this.Value = value;
            this.Type = type;
        }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// These methods hide List's with new, so a call through a List&lt;Parameter&gt; reference
    /// reaches List.Add directly and stores the original object, not a copy.
    /// </summary>
    public class ParametersList : List<Parameter>
    {
        public ParametersList()
        {

        }

        public new virtual void Add(Parameter p)
        {
            base.Add(new Parameter(p));
        }

        public virtual void Add(Parameter p, string defaultValue)
        {
            base.Add(new Parameter(p, defaultValue));
        }

        /// <summary>
        /// For a name that already exists, only DefaultValue is copied onto the existing entry; a
        /// new name is added as a copy.
        /// </summary>
        public virtual void AddOrUpdate(Parameter p)
        {
            if (this.Contains(p.Name))
            {
                var existing = this.Get(p.Name);
                existing.DefaultValue = p.DefaultValue;
            }
            else
            {
                base.Add(new Parameter(p));              
            }
        }

        /// <summary>
        /// Single throws InvalidOperationException when no parameter matches, or more than one
        /// does, ignoring case; check with Contains first.
        /// </summary>
        public Parameter Get(string paramName)
        {
            return this.Single(p => p.Name.Equals(paramName, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool Contains(string paramName)
        {
            return this.Any(p => p.Name.Equals(paramName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Returns this same list, not a copy.
        /// </summary>
        public ParametersList ParameterDefinitions { get { return this; } }
    }

    public class OptionValue
    {
        public OptionValue()
        { }

        public OptionValue(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
        public string Key { get; set; }
        public string Value { get; set; }
    }
    public class ParameterValues
    {
        public ParameterValues()
        {
            Values = new List<ParamVal>();
        }
        public List<ParamVal> Values { get; set; }
    }
    #endregion

    public class ParameterIn
    {
        public string Name { get; set; }
        public string DefaultValue { get; set; }
        public bool IsConfigurable { get; set; }
        public bool IsRequired { get; set; }
        public string SectionId { get; set; }
        public string CategoryId { get; set; }
    }

    public static class ObjectParser
    {
        /// <summary>
        /// Returns false if any read-write property has no key in settingsIn, but it still sets all
        /// the others. Parsing uses TryParse, and a failure stores the default: "abc" for an int
        /// stores 0, and "yes" for a bool stores false. Properties of any other type are left
        /// unchanged yet still count as found.
        /// </summary>
        public static bool SetPropertiesFromDict(object obj, Dictionary<string, string> settingsIn)
        {
            bool ret = true;
            foreach(var p in GetPublicInstanceProperties(obj.GetType()))
            {
                var propType = p.PropertyType;
                var propName = p.Name;
                if (!settingsIn.ContainsKey(propName))
                {
                    ret = false;
                    continue;
                }

                var vStr = settingsIn[propName];
                if (propType == typeof(string))
                {
                    p.SetValue(obj, vStr);
                }
                else if (propType == typeof(bool))
                {
                    bool vBool;
                    bool.TryParse(vStr, out vBool);
                    p.SetValue(obj, vBool);
                }
                else if (propType == typeof(int))
                {
                    int vInt;
                    int.TryParse(vStr, out vInt);
                    p.SetValue(obj, vInt);
                }
                else if (propType == typeof(Int64))
                {
                    Int64 vInt64;
                    Int64.TryParse(vStr, out vInt64);
                    p.SetValue(obj, vInt64);
                }
                else if (propType == typeof(decimal))
                {
                    decimal vDecimal;
                    decimal.TryParse(vStr, out vDecimal);
                    p.SetValue(obj, vDecimal);
                }

            }

            return ret;
        }

        /// <summary>
        /// Each read-write property becomes an entry; a null value, or a ToString that throws, is
        /// stored as null.
        /// </summary>
        public static Dictionary<string,string> GetPropertiesAsDict(object obj)
        {
            var ret = new Dictionary<string,string>();
            foreach (var p in GetPublicInstanceProperties(obj.GetType()))
            {
                var propType = p.PropertyType;
                var propName = p.Name;
                var vObj = p.GetValue(obj);
                string vStr = null;
                if (vObj != null)
                {
                    try
                    {
                        vStr = vObj.ToString();
                    }
                    catch(Exception)
                    {
                    }
                }
                ret.Add(propName, vStr);
            }

            return ret;
        }

        /// <summary>
        /// Adds entries to the caller's dictionary and returns that same instance, with each key
        /// being the property name after a prefix: Name becomes "__Parameter_Name".
        /// ListDictionary.Add throws if a key is already present, and a failed ToString is logged
        /// with the value left null.
        /// </summary>
        public static ListDictionary AddPropertiesToListDictionary(object obj, ListDictionary properties)
        {
            foreach (var p in GetPublicInstanceProperties(obj.GetType()))
            {
                var propType = p.PropertyType;
                var propName = string.Format("__Parameter_{0}", p.Name);
                var vObj = p.GetValue(obj);
                string vStr = null;
                if (vObj != null)
                {
                    try
                    {
                        vStr = vObj.ToString();
                    }
                    catch (Exception e)
                    {
                        EventLogLogger.LogError($"Failed to parse parameter : {p.Name}, error {e.Message}");
                    }
                }
                properties.Add(propName, vStr);
            }

            return properties;
        }

        /// <summary>
        /// Keeps only properties that have both a get and a set accessor, so all three helpers read
        /// and write the same set of properties.
        /// </summary>
        static IEnumerable<System.Reflection.PropertyInfo> GetPublicInstanceProperties(Type type)
        {
            return 
                type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(p => p.SetMethod != null && p.GetMethod != null);
        }
    }
}
