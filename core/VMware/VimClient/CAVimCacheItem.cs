/*
 * Caches vSphere lookups for one VimClient connection: data centers and clusters found by name,
 * folder references keyed by data center and folder, and the SearchIndex view. Each getter queries
 * the server only on the first request for a key and afterwards returns the stored object. Folder
 * lookup resolves its data center through GetDatacenter first. Client must be set before any
 * getter or SI is used.
 */
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using VMware.Vim;
using SelbeLix.VMware.VimClient.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Service;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.VMware.VimClient
{
    public class CAVimCacheItem
    {
        private SearchIndex _si;

        public global::VMware.Vim.VimClient Client { get; set; }
        public Dictionary<string, Datacenter> DatacentersByName { get; set; }
        public Dictionary<string, ClusterComputeResource> DatastoreClusterByName { get; set; }
        public Dictionary<string, ManagedObjectReference> FoldersByName { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime RemovedTime { get; set; }

        public CAVimCacheItem()
        {
            DatacentersByName = new Dictionary<string, Datacenter>();
            DatastoreClusterByName = new Dictionary<string, ClusterComputeResource>();
            FoldersByName = new Dictionary<string, ManagedObjectReference>();
        }

        /// <summary>
        /// Fetched from the server on first read and reused after that; reading it while Client is
        /// null throws NullReferenceException.
        /// </summary>
        public SearchIndex SI { get { if (_si == null) _si = (SearchIndex)Client.GetView(Client.ServiceContent.SearchIndex, null); return _si; } }

        public Datacenter GetDatacenter(string dcName)
        {
            if (!DatacentersByName.ContainsKey(dcName))
            {
                NameValueCollection propertyFilter = new NameValueCollection();
                propertyFilter.Add("name", dcName);
                String[] properties = null;

                // The case-insensitive check lets "dc1" match a data center named "DC1", but the
                // dictionary key keeps the caller's spelling, so "dc1" and "DC1" become separate
                // cache entries for the same object.
                var dc = Client.FindEntityViews(typeof(Datacenter), null, propertyFilter, properties).FirstOrDefault(d => (d as Datacenter)?.Name?.Equals(dcName, StringComparison.InvariantCultureIgnoreCase) == true) as Datacenter;
                // With no match nothing is cached, so the indexer below throws
                // KeyNotFoundException and the next call queries the server again.
                if (dc != null)
                    DatacentersByName.Add(dcName, dc);
            }

            return DatacentersByName[dcName];
        }

        public ClusterComputeResource GetDatastoreCluster(string cluster)
        {
            if (!DatastoreClusterByName.ContainsKey(cluster))
            {
                NameValueCollection propertyFilter = new NameValueCollection();
                propertyFilter.Add("name", cluster);
                String[] properties = null;

                // Same lookup as GetDatacenter, limited to ClusterComputeResource entities; an
                // unmatched name also ends in KeyNotFoundException.
                var c = Client.FindEntityViews(typeof(ClusterComputeResource), null, propertyFilter, properties).FirstOrDefault(d => (d as ClusterComputeResource)?.Name?.Equals(cluster, StringComparison.InvariantCultureIgnoreCase) == true) as ClusterComputeResource;
                if (c != null)
                    DatastoreClusterByName.Add(cluster, c);
            }

            return DatastoreClusterByName[cluster];
        }

        public ManagedObjectReference GetCATenantFolderMoRef(string datacenterName, string folderName)
        {
            // Keyed by data center and folder name, so the same folder name under two data centers
            // is cached separately.
            var folderKey = datacenterName + "/" + folderName;
            if (!FoldersByName.ContainsKey(folderKey))
            {
                // Throws for an unknown data center before any folder search runs.
                var dc = GetDatacenter(datacenterName);
                var folder = SI.FindChild(dc.VmFolder, folderName);
                // The FindChild result is stored as it is, so later calls for this key skip the
                // search.
                FoldersByName.Add(folderKey, folder);
            }

            return FoldersByName[folderKey];
        }
    }
}
