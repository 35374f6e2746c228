/*
 * Exposes usage values to evaluated formulas by name. GetValue looks the name up in the wrapped
 * dictionary and parses the stored string as a double. When the name is absent it returns the
 * default value, which is 0 unless the constructor was given another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelbeLix.WAP.Billing.Common.Pricing
{
    public class ResourcesObject
    {
        private IDictionary<string, string> Resources { get; set; }

        private double DefaultValue { get; set; }

        public ResourcesObject(IDictionary<string, string> resources, double defaultValue = 0.0)
        {
            Resources = resources;
            DefaultValue = defaultValue;
        }

        public double GetValue(string resourceName)
        {
            if (Resources.ContainsKey(resourceName))
            {
                return ParseResourceValue(Resources[resourceName], resourceName);
            }

            return DefaultValue;
        }

        public static double ParseResourceValue(string resourceValueStr, string resourceName)
        {
            // Commas become dots before parsing, so "3,5" reads as 3.5, but "1,234.5" becomes
            // "1.234.5" and fails to parse.
            if (resourceValueStr.Contains(","))
            {
                resourceValueStr = resourceValueStr.Replace(",", ".");
            }

            if (double.TryParse(resourceValueStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var resourceDoubleValue))
            {
                return resourceDoubleValue;
            }

            // Unparsable text throws a FormatException naming the resource, and the calculator
            // rewraps it.
            throw new FormatException("Couldn't parse the value of metered resource " + resourceName + ". Source Value: " + resourceValueStr);
        }
    }
}
