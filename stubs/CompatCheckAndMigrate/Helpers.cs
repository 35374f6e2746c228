// Stands in for CompatCheckAndMigrate.Helpers: the Windows logon impersonation and the remote IIS check that
// VConnectConnectionsService runs when it validates a Windows Server connection. Windows logon can't be had here:
// impersonation keeps the current account; the IIS check connects to the server's web port.
// GetWebsites reads a server's IIS sites for discovery. There is no remote Windows server here: a server is a local
// folder named after the computer under IIS_SERVERS_ROOT (default: <temp>/iis-servers) holding its
// applicationHost.config; a site's physical path (C:\inetpub\x) lies under it as C/inetpub/x, with its web.config.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Linq;
using CompatCheckAndMigrate.DataContracts;

namespace CompatCheckAndMigrate.Helpers
{
    public static class Impersonator
    {
        public static IDisposable ImpersonateUser(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException("No user name to log on with.", "userName");
            return new Scope();
        }

        class Scope : IDisposable
        {
            public void Dispose() { }
        }
    }

    public static class IISWebsiteHelper
    {
        public static bool ConnectToServer(string computerName, string userName, string password)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(computerName, 80).Wait(TimeSpan.FromSeconds(5)) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The server's sites with their bindings, application pool and the databases of their web.config's connection strings.</summary>
        public static List<IISWebsite> GetWebsites(string computerName)
        {
            var root = Path.Combine(Environment.GetEnvironmentVariable("IIS_SERVERS_ROOT") ?? Path.Combine(Path.GetTempPath(), "iis-servers"), computerName);
            var host = XDocument.Load(Path.Combine(root, "applicationHost.config")).Root.Element("system.applicationHost");
            var pools = host.Element("applicationPools")?.Elements("add").ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("managedRuntimeVersion"))
                        ?? new Dictionary<string, string>();
            var sites = new List<IISWebsite>();
            foreach (var site in host.Element("sites")?.Elements("site") ?? Enumerable.Empty<XElement>())
            {
                var app = site.Elements("application").FirstOrDefault(a => (string)a.Attribute("path") == "/");
                var pool = (string)app?.Attribute("applicationPool") ?? "DefaultAppPool";
                var website = new IISWebsite
                {
                    Name = (string)site.Attribute("name"),
                    SiteId = (long?)site.Attribute("id") ?? 0,
                    PhysicalPath = (string)app?.Elements("virtualDirectory").FirstOrDefault(v => (string)v.Attribute("path") == "/")?.Attribute("physicalPath"),
                    AppPoolName = pool,
                    ManagedRuntimeVersion = pools.TryGetValue(pool, out var version) ? version : null,
                    Bindings = site.Element("bindings")?.Elements("binding").Select(b => b.Attribute("protocol")?.Value + "/" + b.Attribute("bindingInformation")?.Value).ToList() ?? new List<string>()
                };
                var webConfig = website.PhysicalPath == null ? null
                    : Path.Combine(root, website.PhysicalPath.Replace("%SystemDrive%", "C:").Replace(":", "").Replace('\\', '/'), "web.config");
                if (webConfig != null && File.Exists(webConfig))
                {
                    website.Databases = XDocument.Load(webConfig).Root.Element("connectionStrings")?.Elements("add")
                        .Select(c => new Database { Name = (string)c.Attribute("name"), ConnectionString = (string)c.Attribute("connectionString") }).ToList() ?? new List<Database>();
                }
                sites.Add(website);
            }
            return sites;
        }
    }
}
