// Stands in for VMware PowerCLI's .NET client (VMware.Vim.VimClient): connects to a configured vCenter URL
// and reads that server's in-memory inventory (VimInventory). No network; an unseen server starts empty.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VMware.Vim
{
    public class VimClient
    {
        VimInventory inventory;
        bool loggedIn;

        public ServiceContent ServiceContent { get; private set; }

        public void Connect(string serviceUrl)
        {
            if (!Uri.TryCreate(serviceUrl, UriKind.Absolute, out var uri) || (uri.Scheme != "https" && uri.Scheme != "http"))
                throw new ArgumentException("Invalid vCenter URL: " + serviceUrl);
            inventory = VimInventory.For(serviceUrl);
            ServiceContent = new ServiceContent { SearchIndex = inventory.SearchIndexRef };
        }

        public void Login(string username, string password)
        {
            if (inventory == null) throw new InvalidOperationException("not connected");
            if (string.IsNullOrEmpty(username)) throw new InvalidOperationException("Incorrect UserNamePassword");
            loggedIn = true;
        }

        public void Disconnect()
        {
            loggedIn = false;
            inventory = null;
        }

        VimInventory Inventory
        {
            get
            {
                if (inventory == null || !loggedIn) throw new InvalidOperationException("The session is not authenticated.");
                return inventory;
            }
        }

        public ViewBase GetView(ManagedObjectReference moRef, string[] properties)
        {
            var inv = Inventory;
            if (moRef.Equals(inv.SearchIndexRef)) return new SearchIndex(inv) { MoRef = moRef };
            return inv.Get(moRef) ?? throw new InvalidOperationException("The object '" + moRef + "' has already been deleted or has not been completely created");
        }

        public List<EntityViewBase> FindEntityViews(Type viewType, ManagedObjectReference beginEntity)
            => FindEntityViews(viewType, beginEntity, null, null);

        /// <summary>Entities of the type under beginEntity (null: anywhere) whose properties match the filter
        /// (property path -> regular expression, case-insensitive); null when none match.</summary>
        public List<EntityViewBase> FindEntityViews(Type viewType, ManagedObjectReference beginEntity, NameValueCollection filter, string[] properties)
        {
            var inv = Inventory;
            var found = inv.All().Where(e => viewType.IsInstanceOfType(e)
                && (beginEntity == null || inv.IsUnder(e, beginEntity))
                && (filter == null || filter.AllKeys.All(k => Regex.IsMatch(Read(e, k)?.ToString() ?? "", filter[k], RegexOptions.IgnoreCase)))).ToList();
            return found.Count == 0 ? null : found;
        }

        static object Read(object o, string path)
        {
            foreach (var name in path.Split('.'))
            {
                if (o == null) return null;
                var p = o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                o = p?.GetValue(o);
            }
            return o;
        }
    }

    public class SearchIndex : ViewBase
    {
        readonly VimInventory inventory;

        internal SearchIndex(VimInventory inventory) { this.inventory = inventory; }

        public ManagedObjectReference FindChild(ManagedObjectReference entity, string name)
            => inventory.Children(entity).FirstOrDefault(e => e.Name == name)?.MoRef;

        /// <summary>Path like /Datacenter/vm/Folder/VmName from the root folder; null when any step is missing.</summary>
        public ManagedObjectReference FindByInventoryPath(string inventoryPath)
        {
            var current = inventory.RootFolder.MoRef;
            foreach (var step in inventoryPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current = FindChild(current, step);
                if (current == null) return null;
            }
            return current;
        }
    }
}
