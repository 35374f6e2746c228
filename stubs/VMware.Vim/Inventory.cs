// Stands in for a vCenter server's inventory as seen through VMware PowerCLI's .NET API (VMware.Vim.dll).
// Each server URL has one in-memory inventory that starts empty (a root folder only); entities are added by the
// calls that create them (or by a test / the README example through Add). A server on 127.0.0.1 also answers
// HTTP on its port (InventoryHttp.cs) for the PowerCLI stand-in module.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

[assembly: AssemblyVersion("6.0.0.0")]

namespace VMware.Vim
{
    public partial class VimInventory
    {
        static readonly Dictionary<string, VimInventory> servers = new Dictionary<string, VimInventory>(StringComparer.OrdinalIgnoreCase);
        readonly List<EntityViewBase> entities = new List<EntityViewBase>();
        int nextId;

        public Folder RootFolder { get; }
        public ManagedObjectReference SearchIndexRef { get; } = new ManagedObjectReference { Type = "SearchIndex", Value = "SearchIndex" };

        VimInventory() { RootFolder = Add(new Folder { Name = "Datacenters" }, null); }

        /// <summary>The inventory of the server at this URL (host and port); created empty on first use.</summary>
        public static VimInventory For(string url)
        {
            var uri = new Uri(url);
            lock (servers)
            {
                var key = uri.Host + ":" + uri.Port;
                if (!servers.TryGetValue(key, out var inv))
                {
                    servers[key] = inv = new VimInventory();
                    inv.Listen(uri);
                }
                return inv;
            }
        }

        /// <summary>Adds an entity under a parent (null: the root folder) and gives it a managed object reference.</summary>
        public T Add<T>(T entity, ManagedObjectReference parent) where T : EntityViewBase
        {
            lock (entities)
            {
                entity.MoRef = new ManagedObjectReference { Type = typeof(T).Name, Value = typeof(T).Name.ToLowerInvariant() + "-" + (++nextId) };
                entity.Parent = parent ?? RootFolder?.MoRef;
                entities.Add(entity);
                if (entity is Datacenter dc)
                {
                    dc.VmFolder = Add(new Folder { Name = "vm" }, dc.MoRef).MoRef;
                    dc.HostFolder = Add(new Folder { Name = "host" }, dc.MoRef).MoRef;
                }
                return entity;
            }
        }

        public void Remove(ManagedObjectReference moRef)
        {
            lock (entities) entities.RemoveAll(e => e.MoRef.Equals(moRef) || IsUnder(e, moRef));
        }

        public EntityViewBase Get(ManagedObjectReference moRef)
        {
            lock (entities) return entities.FirstOrDefault(e => e.MoRef.Equals(moRef));
        }

        public List<EntityViewBase> Children(ManagedObjectReference parent)
        {
            lock (entities) return entities.Where(e => parent.Equals(e.Parent)).ToList();
        }

        public bool IsUnder(EntityViewBase e, ManagedObjectReference ancestor)
        {
            for (var p = e.Parent; p != null; p = Get(p)?.Parent)
                if (p.Equals(ancestor)) return true;
            return false;
        }

        public List<EntityViewBase> All()
        {
            lock (entities) return entities.ToList();
        }
    }
}
