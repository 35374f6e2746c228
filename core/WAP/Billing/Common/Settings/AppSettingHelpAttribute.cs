/*
 * Attaches help text to a property; the parameterless constructor sets an empty string rather than
 * null.
 */
using System;


namespace SelbeLix.WAP.Billing.Common.Settings
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AppSettingHelpAttribute : Attribute
    {
        public string HelpText { get; set; }

        public AppSettingHelpAttribute()
        {
            this.HelpText = String.Empty;
        }

        public AppSettingHelpAttribute(string helpText)
        {
            this.HelpText = helpText;
        }
    }
}
