/*
 * Payload carrying a resource pool name, used by CreateRPResult.
 */
namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class ResourcePoolResult
    {
        public string ResourcePoolName { get; set; }
    }
}
