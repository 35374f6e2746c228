// Stands in for the Windows Azure Pack Websites management endpoint (none can be had here): answers on 127.0.0.1 the
// tenant (cloud) call that 068's site operations make through WebCloudClient - a site's publishing profile under
// /services/webspaces/{cloudId}/subscriptions/{subscription}/webspaces/{webSpace}/sites/{site}/publishxml - for the
// sites it holds. A site's profile names it as its Web Deploy site (msdeploySite). Calls without a bearer token get 401.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Web.Hosting.Administration
{
    public sealed class WebsitesStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _sites = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The endpoint at http://127.0.0.1:{port}/ (the connection's admin endpoint URL).</summary>
        public WebsitesStandIn(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        /// <summary>A site of the subscription's webspace in the cloud.</summary>
        public void AddSite(string cloudId, string subscription, string webSpace, string name)
        {
            lock (_sites) _sites.Add(string.Join("/", "services/webspaces", cloudId, "subscriptions", subscription, "webspaces", webSpace, "sites", name));
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).Trim('/'), site = null;
                bool known;
                lock (_sites) known = path.EndsWith("/publishxml") && _sites.Contains(site = path.Substring(0, path.Length - "/publishxml".Length));
                if (!(ctx.Request.Headers["Authorization"] ?? "").StartsWith("Bearer "))
                    Answer(ctx, 401, "text/plain", "Bearer token required");
                else if (ctx.Request.HttpMethod != "GET" || !known)
                    Answer(ctx, 404, "text/plain", "Not found: " + path);
                else
                {
                    string name = SecurityElement.Escape(site.Substring(site.LastIndexOf('/') + 1));
                    Answer(ctx, 200, "application/xml; charset=utf-8", "<publishData><publishProfile profileName=\"" + name + " - Web Deploy\" publishMethod=\"MSDeploy\" publishUrl=\"127.0.0.1:8172\" msdeploySite=\""
                        + name + "\" userName=\"$" + name + "\" userPWD=\"" + Guid.NewGuid().ToString("N") + "\" /></publishData>");
                }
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
