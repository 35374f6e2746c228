// Stands in for WCF Data Services 5 (Microsoft.Data.Services.Client), System.Data.Services.Client:
// the link of an entity's named stream (the SPF client reads a VM's console stream link).
namespace System.Data.Services.Client
{
    public sealed class DataServiceStreamLink
    {
        public string Name { get; set; }

        public Uri EditLink { get; set; }

        public Uri SelfLink { get; set; }

        public string ContentType { get; set; }
    }
}
