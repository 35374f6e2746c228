/*
 * Json.NET binding for a hypervisor list response. The top-level "hypervisors" array becomes
 * HypervisorDetail items, each with status, state, host, type, capacity and usage figures and an
 * embedded service record. Each JsonProperty attribute ties a snake_case JSON key to its C#
 * property, so a property can be renamed while binding still works, but changing a key string
 * stops that value from binding.
 */
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    public class OpenStackHypervisors
    {
        [JsonProperty("hypervisors")]
        public List<HypervisorDetail> HypervisorsList { get; set; }
    }

    public class Service
    {
        [JsonProperty("host")]
        public string Host { get; set; }

        /// <summary>
        /// Typed as object so a null, a string or any other JSON value binds without conversion.
        /// </summary>
        [JsonProperty("disabled_reason")]
        public object DisabledReason { get; set; }

        [JsonProperty("id")]
        public int ServiceId { get; set; }
    }
    public class HypervisorDetail
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("service")]
        public Service ServiceDetail { get; set; }

        /// <summary>
        /// Used and total counts come as separate integers; for example vcpus 16 with vcpus_used 6
        /// leaves 10 unused.
        /// </summary>
        [JsonProperty("vcpus_used")]
        public int VcpusUsed { get; set; }

        [JsonProperty("hypervisor_type")]
        public string HypervisorType { get; set; }

        [JsonProperty("local_gb_used")]
        public int StorageUsedInGb { get; set; }

        [JsonProperty("vcpus")]
        public int TotalVcpus { get; set; }

        [JsonProperty("hypervisor_hostname")]
        public string HypervisorHostname { get; set; }

        [JsonProperty("memory_mb_used")]
        public int MemoryUsedInMb { get; set; }

        [JsonProperty("memory_mb")]
        public int TotalMemoryInMb { get; set; }

        [JsonProperty("state")]
        public string HypervisorState { get; set; }

        [JsonProperty("host_ip")]
        public string HostIp { get; set; }

        /// <summary>
        /// The CPU description is kept as one raw string and is not parsed here.
        /// </summary>
        [JsonProperty("cpu_info")]
        public string CpuInfo { get; set; }

        [JsonProperty("hypervisor_version")]
        public int HypervisorVersion { get; set; }

        [JsonProperty("local_gb")]
        public int LocalStorageGb { get; set; }

        /// <summary>
        /// The hypervisor's own id, separate from ServiceDetail.ServiceId, which identifies the
        /// embedded service record.
        /// </summary>
        [JsonProperty("id")]
        public int HypervisorId { get; set; }
    }
}
