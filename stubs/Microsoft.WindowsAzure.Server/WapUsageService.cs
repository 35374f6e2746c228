// Stand-in for the Windows Azure Pack usage service (the usage REST endpoint that resource providers' billing agents read):
// an HTTP listener on 127.0.0.1 that hands out the usage records and subscription add-on events kept in WapStore,
// in batches: GET {prefix}usage?batchSize=N&startId=M, GET {prefix}billing/subscriptionAddons?batchSize=N&startId=M.
// Basic credentials are required when given at start.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.WindowsAzure.Server.Management
{
    public sealed class WapUsageService : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string basicAuth;

        /// <param name="prefix">e.g. "http://127.0.0.1:30022/"</param>
        public WapUsageService(string prefix, string userName = null, string password = null)
        {
            listener.Prefixes.Add(prefix);
            if (userName != null) basicAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            listener.Start();
            Task.Run(() => Serve());
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception ex) { Write(ctx, HttpStatusCode.InternalServerError, JsonConvert.SerializeObject(new { message = ex.Message })); }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            if (basicAuth != null && ctx.Request.Headers["Authorization"] != basicAuth)
            {
                Write(ctx, HttpStatusCode.Unauthorized, "[]");
                return;
            }
            int batchSize;
            long startId;
            if (!int.TryParse(ctx.Request.QueryString["batchSize"], out batchSize)) batchSize = 100;
            if (!long.TryParse(ctx.Request.QueryString["startId"], out startId)) startId = 1;
            var path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            lock (WapStore.Sync)
            {
                var source = path.EndsWith("/billing/subscriptionAddons", StringComparison.OrdinalIgnoreCase) ? WapStore.AddOnEvents
                    : path.EndsWith("/usage", StringComparison.OrdinalIgnoreCase) ? WapStore.UsageRecords : null;
                if (source == null)
                {
                    Write(ctx, HttpStatusCode.NotFound, "[]");
                    return;
                }
                var batch = source.Where(r => (long?)r["EventId"] >= startId).OrderBy(r => (long)r["EventId"]).Take(batchSize).ToList();
                Write(ctx, HttpStatusCode.OK, JsonConvert.SerializeObject(batch));
            }
        }

        static void Write(HttpListenerContext ctx, HttpStatusCode status, string json)
        {
            var body = Encoding.UTF8.GetBytes(json);
            ctx.Response.StatusCode = (int)status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
