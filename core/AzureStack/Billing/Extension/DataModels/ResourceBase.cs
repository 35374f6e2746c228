/*
 * Shared base that gives Service and ServiceProperties a key id and a location.
 */
using System.ComponentModel.DataAnnotations;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    public class ResourceBase
    {
        [Key]
        public string id { get; set; }
        public string location { get; set; }
    }
}
