namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    public class ConfigOptions
    {
        public ConfigOption[] ConfigOption { get; set; }
    }

    public class ConfigOption
    {
        public string Id { get; set; }
        public string Option { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// For calculated fields, Value holds a JSON string rather than a plain value.
        /// </summary>
        public string Value { get; set; } // This field is JSON string for Calcuated fields
    }
}
