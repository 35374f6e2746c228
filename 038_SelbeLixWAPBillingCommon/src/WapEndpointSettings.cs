namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// A row of the Windows Azure Pack configuration stores' Config.Settings table: a setting's
    /// namespace (the site or service it belongs to), its name and its value.
    /// </summary>
    public class WapEndpointSettings
    {
        public string Namespace { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
