/*
 * Attaches a fixed option list to a property; the CSV constructor splits on commas without
 * trimming, and the parameterless one leaves Options null.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SelectBoxOptionsAttribute : Attribute
    {
        public List<String> Options { get; set; }

        public SelectBoxOptionsAttribute()
        {
        }

        public SelectBoxOptionsAttribute(string optionsCsv)
        {
            this.Options = new List<String>(optionsCsv.Split(','));
        }
    }
}
