// Stand-in for the Windows Azure Pack Websites data contracts (Microsoft.Web.Hosting.Administration), as plain data classes.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.Web.Hosting.Administration
{
    public enum DatabaseServerType { Custom = 0, SQLServer = 1, SQLAzure = 2, MySql = 3 }
    public enum ComputeModeOptions { Shared = 0, Dedicated = 1 }

    [DataContract]
    public class WebSystem
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Location { get; set; }
    }

    [DataContract]
    public class SiteWithDetails
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Subscription { get; set; }
        [DataMember] public string WebSpace { get; set; }
        [DataMember] public string Owner { get; set; }
        [DataMember] public string UNCPath { get; set; }
        [DataMember] public string SiteMode { get; set; }
        [DataMember] public ComputeModeOptions? ComputeMode { get; set; }
        [DataMember] public string SKU { get; set; }
        [DataMember] public int? NumberOfWorkers { get; set; }
        [DataMember] public string ResourceGroup { get; set; }
        [DataMember] public string State { get; set; }
    }

    /// <summary>The sites of a web system, by name.</summary>
    [CollectionDataContract(ItemName = "Site", KeyName = "Name", ValueName = "Details")]
    public class SiteList : Dictionary<string, SiteWithDetails> { }

    /// <summary>A site's configuration as the service returns it: setting name to value.</summary>
    [CollectionDataContract(ItemName = "Setting", KeyName = "Name", ValueName = "Value")]
    public class SiteConfig : Dictionary<string, string> { }

    [CollectionDataContract(ItemName = "Pair", KeyName = "Name", ValueName = "Value")]
    public class NameValuePropertyBag : Dictionary<string, string> { }

    [DataContract]
    public class ConnStringInfo
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string ConnectionString { get; set; }
        [DataMember] public DatabaseServerType Type { get; set; }
    }

    [CollectionDataContract(ItemName = "ConnString")]
    public class ConnStringPropertyBag : List<ConnStringInfo> { }
}
