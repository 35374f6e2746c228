// Stands in for the Windows Azure Pack Websites management endpoint (none can be had here): answers on 127.0.0.1 the
// calls that the WapWebsites platform's operations make through WebAdminClient and WebCloudClient under /services/webspaces/{cloudId}/ -
// the web systems and their sites (webadmin/...), and per site (subscriptions/{s}/webspaces/{w}/sites/{site}/...) its
// publishing profile, configuration, app settings, connection strings and metadata - for the sites it holds, as the
// clients' data contracts serialize them. A site's profile names it as its Web Deploy site (msdeploySite). Calls
// without a bearer token get 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Web.Hosting.Administration
{
    public sealed class WebsitesStandIn : IDisposable
    {
        private class HostedSite
        {
            public string CloudId;
            public WebSystem System;
            public SiteWithDetails Site;
            public ConnStringPropertyBag ConnectionStrings = new ConnStringPropertyBag();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<HostedSite> _sites = new List<HostedSite>();

        /// <summary>The endpoint at http://127.0.0.1:{port}/ (the connection's admin endpoint URL).</summary>
        public WebsitesStandIn(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        /// <summary>A site (its subscription, webspace and name set) on a web system of the cloud, with its connection strings.</summary>
        public void AddSite(string cloudId, WebSystem system, SiteWithDetails site, params ConnStringInfo[] connectionStrings)
        {
            var hosted = new HostedSite { CloudId = cloudId, System = system, Site = site };
            hosted.ConnectionStrings.AddRange(connectionStrings);
            lock (_sites) _sites.Add(hosted);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try
                {
                    if (!(ctx.Request.Headers["Authorization"] ?? "").StartsWith("Bearer "))
                        Answer(ctx, 401, "text/plain", "Bearer token required");
                    else
                        lock (_sites) Serve(ctx, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).Trim('/').Split('/'));
                }
                catch (Exception ex) { Answer(ctx, 500, "text/plain", ex.Message); }
            }
        }

        // p: services/webspaces/{cloudId}/webadmin/systems[/{system}/sites] or .../{cloudId}/subscriptions/{s}/webspaces/{w}/sites/{site}[/...]
        private void Serve(HttpListenerContext ctx, string[] p)
        {
            var cloud = _sites.Where(s => p.Length > 2 && p[0] == "services" && p[1] == "webspaces" && s.CloudId == p[2]).ToList();
            string path = string.Join("/", p.Skip(3));
            if (path == "webadmin/systems")
                Json(ctx, cloud.Select(s => s.System).GroupBy(s => s.Name).Select(g => g.First()).ToList());
            else if (p.Length == 7 && p[3] == "webadmin" && p[6] == "sites")
            {
                var list = new SiteList();
                foreach (var s in cloud.Where(s => s.System.Name == p[5])) list[s.Site.Name] = s.Site;
                Json(ctx, list);
            }
            else
            {
                var site = cloud.FirstOrDefault(s => p.Length > 9 && p[3] == "subscriptions" && s.Site.Subscription == p[4] && s.Site.WebSpace == p[6] && s.Site.Name == p[8]);
                string part = site == null ? null : string.Join("/", p.Skip(9));
                string name = site == null ? null : SecurityElement.Escape(site.Site.Name);
                if (part == "publishxml")
                    Answer(ctx, 200, "application/xml; charset=utf-8", "<publishData><publishProfile profileName=\"" + name + " - Web Deploy\" publishMethod=\"MSDeploy\" publishUrl=\"127.0.0.1:8172\" msdeploySite=\""
                        + name + "\" userName=\"$" + name + "\" userPWD=\"" + Guid.NewGuid().ToString("N") + "\" /></publishData>");
                else if (part == "config")
                    Json(ctx, new SiteConfig());
                else if (part == "config/appsettings" || part == "config/metadata")
                    Json(ctx, new NameValuePropertyBag());
                else if (part == "config/connectionstrings")
                    Json(ctx, site.ConnectionStrings);
                else
                    Answer(ctx, 404, "text/plain", "Not found: " + string.Join("/", p));
            }
        }

        private static void Json<T>(HttpListenerContext ctx, T value)
        {
            using (var body = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(body, value);
                Answer(ctx, 200, "application/json; charset=utf-8", Encoding.UTF8.GetString(body.ToArray()));
            }
        }

        private static void Answer(HttpListenerContext ctx, int status, string contentType, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
