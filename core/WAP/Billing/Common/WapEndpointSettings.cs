namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// A row of the WAP store's Config.Settings table (a setting's namespace, name and value).
    /// </summary>
    public class WapEndpointSettings
    {
        public string Namespace { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
