/*
 * A serializable snapshot of one discovered hosted website. It holds the subscription and cloud
 * identifiers, the site details and configuration, its publishing profile as XML text, and its app
 * settings, connection strings and metadata.
 */
using System.Runtime.Serialization;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites
{
    [DataContract]
    public class WapWebsiteDiscoveryInfo
    {
        /// <summary>
        /// Every member is marked IsRequired = false, so a payload that lacks any of them still
        /// deserializes, and the missing member is left at its default value.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string SubscriptionId { get; set; }

        [DataMember(IsRequired = false)]
        public string CloudId { get; set; }

        [DataMember(IsRequired = false)]
        public Microsoft.Web.Hosting.Administration.SiteWithDetails Website { get; set; }

        [DataMember(IsRequired = false)]
        public string PublishXml { get; set; }

        [DataMember(IsRequired = false)]
        public Microsoft.Web.Hosting.Administration.SiteConfig SiteConfig { get; set; }

        [DataMember(IsRequired = false)]
        public Microsoft.Web.Hosting.Administration.NameValuePropertyBag AppSettings { get; set; }

        [DataMember(IsRequired = false)]
        public Microsoft.Web.Hosting.Administration.ConnStringPropertyBag ConnectionStrings { get; set; }

        [DataMember(IsRequired = false)]
        public Microsoft.Web.Hosting.Administration.NameValuePropertyBag Metadata { get; set; }
    }
}
