// Stands in for SimpleClient.SimpleClient, the SimpleClient library's host-level vSphere client: licences,
// root resource pool, datastores, per-user resource pools, delete and power calls by name. Works on the
// in-memory inventory of the VMware.Vim stand-in (no network).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SimpleClient.Providers;
using VMware.Vim;

namespace SimpleClient
{
    public class SimpleClient : VSphereClient
    {
        public SimpleClient(string url, string userName, string password, bool isNotDisableSSO, bool isNotIgnoreCert)
            : base(url, userName, password, isNotDisableSSO, isNotIgnoreCert) { }

        /// <summary>Letters and digits (12-14 characters); a password adds a leading letter and two punctuation marks.</summary>
        public static string GenerateRandomString(bool isPassword = false)
        {
            const string lower = "abcdefghijklmnopqrstuvwxyz", punct = "@$#!-_+";
            using (var rng = RandomNumberGenerator.Create())
            {
                int Next(int max) { var b = new byte[4]; rng.GetBytes(b); return (int)(BitConverter.ToUInt32(b, 0) % (uint)max); }
                var sb = new StringBuilder();
                if (isPassword) sb.Append(lower[Next(26)]);
                sb.Append(lower[Next(26)]).Append(char.ToUpper(lower[Next(26)]));
                if (isPassword) sb.Append(punct[Next(punct.Length)]);
                sb.Append(lower[Next(26)]).Append(char.ToUpper(lower[Next(26)]));
                if (isPassword) sb.Append(punct[Next(punct.Length)]);
                sb.Append(2000 + Next(18000)).Append(2000 + Next(18000));
                return sb.ToString();
            }
        }

        /// <summary>The password of a generated vCenter user, derived from its user name.</summary>
        public static string GetPassword(string userName)
        {
            using (var sha = SHA256.Create())
            {
                var hash = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(userName ?? ""))).Replace("/", "").Replace("+", "");
                return hash.Substring(0, 6).ToLowerInvariant() + "#" + hash.Substring(6, 6).ToUpperInvariant() + "9!";
            }
        }

        /// <summary>An empty vCenter has no licence keys.</summary>
        public List<LicenseInfo> GetLicenses()
        {
            var inv = Inventory;
            return new List<LicenseInfo>();
        }

        /// <summary>The root pool of an inventory without host capacity: nothing available.</summary>
        public ResourcePoolData GetRootResourcePoolDetails()
        {
            var inv = Inventory;
            return new ResourcePoolData();
        }

        public new List<DataStoreSummaryInfo> GetDataStores() => base.GetDataStores().GetResult<List<DataStoreSummaryInfo>>();

        public bool CreateUserResourcePool(string userName, string password, string poolName, string description, int cpuCores, long memoryMB, ref ResourcePoolAllocation allocation)
        {
            var inv = Inventory;
            if (OfType<ResourcePool>(inv).Any(r => r.Name == poolName))
            {
                allocation = new ResourcePoolAllocation { WasAllocated = false };
                return false;
            }
            inv.Add(new ResourcePool { Name = poolName }, null);
            allocation = new ResourcePoolAllocation { WasAllocated = true, CPUMHz = cpuCores * 1000, MemoryMB = memoryMB };
            return true;
        }

        /// <summary>Deletes the VM, resource pool or folder of that name; false with the reason when none exists.</summary>
        public bool DeleteManagedEntity(string name, ref string error)
        {
            try
            {
                var inv = Inventory;
                var entity = inv.All().FirstOrDefault(e => e.Name == name && (e is VirtualMachine || e is ResourcePool || e is Folder));
                if (entity == null) { error = $"Managed entity '{name}' not found."; return false; }
                inv.Remove(entity.MoRef);
                return true;
            }
            catch (Exception ex) { error = ex.Message; return false; }
        }

        /// <summary>Power operation on a VM found by name (hostName: the vCenter host, not used to narrow).</summary>
        public new VSphereClientResult DoPowerOps(string vmName, string hostName, string operation) => base.DoPowerOps(vmName, null, operation);
    }

    public static class SimpleClientExtensions
    {
        public static bool DeleteManagedEntity(this SimpleClient client, string name, out string error)
        {
            error = "";
            return client.DeleteManagedEntity(name, ref error);
        }
    }

    /// <summary>The library's vim client: the VMware.Vim client it works through.</summary>
    public class VimClient : VMware.Vim.VimClient { }
}
