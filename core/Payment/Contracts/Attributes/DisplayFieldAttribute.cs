/*
 * Defines a property attribute that marks a field for UI rendering, with its field type, render
 * style, help text, name override and sensitivity and edit flags, plus the RenderType styles a
 * field can take.
 */
using System;
using SelbeLix.Payment.Contracts.Definitions;

namespace SelbeLix.Payment.Contracts.Attributes
{
    public enum RenderType
    {
        Show,
        Hidden,
        ComputeOnly,
        Default,
        Text,
        Small,
        SingleBox,
        ReadOnly,
        /// <summary>
        /// Readonly is an alias with the same underlying value as ReadOnly.
        /// </summary>
        Readonly = ReadOnly,
        ReadWrite,
        WriteOnly,
        NonEditable,
        MediumNonEditable
    }

    /// <summary>
    /// For rendering field in the UI
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayFieldAttribute : Attribute
    {
        public FieldType FieldType { get; set; }

        public bool IsSensitiveData { get; set; }

        public bool IsEditable { get; set; }

        public RenderType RenderType { get; set; }

        public string HelpText { get; set; }

        public string FieldName { get; set; }

        public DisplayFieldAttribute()
        {
        }
    }
}
