// The SPF Admin OData proxy's entity types (Admin.cs holds the context and its queries), with the
// properties the SPF client reads and sets.
using System;
using System.Collections.ObjectModel;

namespace SelbeLix.WAP.SpfClient.SpfAdmin
{
    public class CloudService
    {
    }

    public class EventRegistration
    {
    }

    public class InstanceView
    {
    }

    public class Role
    {
    }

    /// <summary>
    /// ServerType and Name are plain text; Stamp.Servers holds these.
    /// </summary>
    public class Server
    {
        public string ServerType { get; set; }
        public string Name { get; set; }
    }

    public class SpfSetting
    {
    }

    /// <summary>
    /// Servers starts as an empty collection, so a stamp read without servers enumerates to nothing
    /// instead of failing on null.
    /// </summary>
    public class Stamp
    {
        public string Name { get; set; }
        public Guid ID { get; set; }
        public ObservableCollection<Server> Servers { get; set; } = new ObservableCollection<Server>();
    }

    /// <summary>
    /// SubscriptionID is Guid?, so a tenant may have no subscription. ID is a non-nullable Guid and
    /// always holds a value.
    /// </summary>
    public class Tenant
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public Guid? SubscriptionID { get; set; }
    }

    public class TrustedIssuer
    {
    }

    public class VM
    {
    }

    /// <summary>
    /// Name, Label and ProvisioningState are text. InstanceView has no members, so it carries no
    /// data.
    /// </summary>
    public class VMRole
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string ProvisioningState { get; set; }
        public InstanceView InstanceView { get; set; }
    }

    public class VMRoleGalleryItem
    {
    }
}
