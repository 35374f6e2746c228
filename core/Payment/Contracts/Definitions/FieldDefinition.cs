/*
 * Turns a type's attributed properties into form field descriptions. GetFieldDefinitionsForDisplay
 * walks the public read-write instance properties and keeps only those marked with
 * DisplayFieldAttribute. For each one it copies the attribute's settings and reads the current
 * value from an optional instance. It then adds Required, MaxLength and DisplayName
 * data-annotation details. FieldType lists the input kinds a field can use, and FieldOption pairs
 * display text with a value for choice fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using SelbeLix.Payment.Contracts.Attributes;
using SelbeLix.Payment.Contracts.DataContracts;

namespace SelbeLix.Payment.Contracts.Definitions
{
    public enum FieldType
    {
        None,
        Text,
        MultiLineText,
        DropDown,
        CheckBox,
        Table,
        Html,
        String,
        MultiLineString,
        HTMLString,
        Boolean,
        List,
        OptionList,
        Select,
        Password
    }

    public class FieldDefinition
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public FieldType FieldType { get; set; }

        public string DisplayName { get; set; }

        public string HelpText { get; set; }

        public int MaxLength { get; set; }

        public List<FieldOption> Options { get; set; }

        public string DefaultValue { get; set; }

        public bool IsRequired { get; set; }

        public bool IsEditable { get; set; }

        public RenderType RenderType { get; set; }

        public bool IsSensitiveData { get; set; }

        /// <summary>
        /// When obj is given it must be an instance of type so its values can be read; without it
        /// every DefaultValue is empty. Fields come back in the order reflection returns the
        /// properties, and Options is left null.
        /// </summary>
        public static List<FieldDefinition> GetFieldDefinitionsForDisplay(Type type, object obj = null, string index = null)
        {
            List<FieldDefinition> fields = new List<FieldDefinition>();
            foreach (var property in GetReadWriteProperties(type))
            {
                // At most one DisplayFieldAttribute can be present, since the attribute does not
                // allow multiple uses; properties without it are skipped.
                DisplayFieldAttribute displayFieldAttr =  property.GetCustomAttributes<DisplayFieldAttribute>().SingleOrDefault();
                if (displayFieldAttr != null)
                {
                    string fieldValue = GetFieldValue(obj, property);
                    var fieldDefinition = new FieldDefinition()
                    {
                        Name = !String.IsNullOrEmpty(displayFieldAttr.FieldName) ? displayFieldAttr.FieldName : property.Name,
                        HelpText = displayFieldAttr.HelpText,
                        RenderType = displayFieldAttr.RenderType,
                        IsSensitiveData = displayFieldAttr.IsSensitiveData,
                        FieldType = displayFieldAttr.FieldType,
                        IsEditable = displayFieldAttr.IsEditable,
                        Type = property.PropertyType,
                        DefaultValue = fieldValue
                    };

                    // Expands the index placeholder: with FieldName "Item{x}Price" and index "3"
                    // the name becomes "Item3Price". Without an index the placeholder is left in
                    // the name.
                    if (!String.IsNullOrEmpty(index) && fieldDefinition.Name.Contains("{x}"))
                    {
                        fieldDefinition.Name = fieldDefinition.Name.Replace("{x}", index);
                    }

                    bool required = Attribute.IsDefined(property, typeof(RequiredAttribute));
                    fieldDefinition.IsRequired = required;
                    
                    var maxLengthAttr = property.GetCustomAttributes<MaxLengthAttribute>().SingleOrDefault();
                    // -1 marks a field that has no MaxLengthAttribute.
                    fieldDefinition.MaxLength = maxLengthAttr != null ? maxLengthAttr.Length : -1;

                    var displayNameAttr = property.GetCustomAttributes<DisplayNameAttribute>().SingleOrDefault();
                    fieldDefinition.DisplayName = displayNameAttr != null ? displayNameAttr.DisplayName : string.Empty;
                    fields.Add(fieldDefinition);
                }
            }

            return fields;
        }

        /// <summary>
        /// An empty string stands for both a missing instance and a null property value, so
        /// DefaultValue cannot tell the two apart.
        /// </summary>
        private static string GetFieldValue(object dataObj, PropertyInfo propertyInfo)
        {
            if (dataObj == null)
                return string.Empty;

            var propertyVal =  propertyInfo.GetValue(dataObj);
            if (propertyVal == null)
                return string.Empty;

            return propertyVal.ToString();
        }

        private static IEnumerable<PropertyInfo> GetReadWriteProperties(Type type)
        {
            // Read-only and write-only properties are excluded, so they never become fields even
            // when they carry DisplayFieldAttribute.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);
        }
    }

    public class FieldOption
    {
        public string DisplayName { get; set; }

        public string Value { get; set; }

        public FieldOption(string displayName, string value)
        {
            this.DisplayName = displayName;
            this.Value = value;
        }
    }
}
