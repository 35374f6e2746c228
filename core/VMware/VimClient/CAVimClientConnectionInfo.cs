/*
 * Holds the settings for one connection to a VM management endpoint. It turns them into two
 * delimited strings: a cache key that includes the password, and a display name that omits it.
 */
namespace SelbeLix.VMware.VimClient {
    internal class CAVimClientConnectionInfo {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Datacenter { get; set; }
        public string Cluster { get; set; }
        public string HostName { get; set; }
        public string ResourcePoolName { get; set; }
        public string FolderName { get; set; }
        public string RootFolderPath { get; set; }
        public bool IsNotIgnoreCert { get; set; }
        public bool IsNotDisableSSO { get; set; }
        public bool IsUseConnectionCache { get; set; }
        /// <summary>
        /// Joins the URL, credentials and placement fields; the three bool flags are left out, so
        /// settings that differ only in those flags share a key. string.Join renders null fields as
        /// empty, so each field keeps its position.
        /// </summary>
        internal string GetCacheKey() {
            string separator = ":_:_:";
            string[] keyComponents = new string[] { Url, Username, Password, Datacenter, Cluster, HostName, ResourcePoolName, FolderName, RootFolderPath };
            return string.Join(separator, keyComponents);
        }
        /// <summary>
        /// Uses the same fields in the same order minus Password, joined by a single colon.
        /// </summary>
        internal string GetConnectionName() {
            string separator = ":";
            string[] keyComponents = new string[] { Url, Username, Datacenter, Cluster, HostName, ResourcePoolName, FolderName, RootFolderPath };
            return string.Join(separator, keyComponents);
        }
    }
}
