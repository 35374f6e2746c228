// Stands in for Azure Resource Manager's usage API (none can be had here), on 127.0.0.1 at the address a test gives:
// the daily usage aggregates of a subscription (GET subscriptions/{id}/providers/Microsoft.Commerce/UsageAggregates) and,
// as Azure Stack's admin endpoint answers them, all subscribers' ones (.../Microsoft.Commerce.Admin/subscriberUsageAggregates).
// The usage rows are those a test adds (AddUsage), kept in memory; a request takes the rows that lie within its
// reportedStartTime..reportedEndTime, in pages of PageSize rows, each but the last with a nextLink (continuationToken).
// As Azure Stack's admin endpoint, it also lists the subscriptions a test adds (AddSubscription; GET subscriptions, what a
// sign-in reads) and keeps a marketplace gallery: adding an item (POST subscriptions/{id}/providers/Microsoft.Gallery.Admin/
// galleryItems, body {"galleryItemUri": ...}) fetches the package (.azpkg) from that URI and keeps it under the identity
// its Manifest.json gives (publisher.name.version); an unreachable or unreadable package is refused (400). GET lists the items.
// Every request needs a bearer token (any non-empty one: the token's issuer is the sign-in stand-in); without one it is
// refused (401), as ARM does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AzureResourceManager
{
    public sealed class UsageApiStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<JObject> _usage = new List<JObject>();
        private readonly List<JObject> _subscriptions = new List<JObject>();
        private readonly List<JObject> _galleryItems = new List<JObject>();

        /// <summary>The gallery's packages by item identity (publisher.name.version), as fetched from their URIs.</summary>
        public Dictionary<string, byte[]> GalleryPackages { get; } = new Dictionary<string, byte[]>();

        /// <summary>Rows per page.</summary>
        public int PageSize { get; set; } = 1000;

        /// <summary>Listens on the given address (http://127.0.0.1:PORT/).</summary>
        public UsageApiStandIn(string url)
        {
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(Loop);
        }

        /// <summary>One day of a meter's usage by a subscription's resource, from the given day's midnight (UTC).</summary>
        public void AddUsage(string subscriptionId, string resourceUri, string meterId, double quantity, DateTime day, IDictionary<string, string> tags = null)
        {
            lock (_usage)
            {
                var name = $"Daily_BRSDT_{day:yyyyMMdd}_{_usage.Count:0000}";
                var instanceData = new JObject { ["Microsoft.Resources"] = new JObject { ["resourceUri"] = resourceUri, ["tags"] = tags == null ? null : JObject.FromObject(tags) } };
                _usage.Add(new JObject
                {
                    ["id"] = $"/subscriptions/{subscriptionId}/providers/Microsoft.Commerce/UsageAggregates/{name}",
                    ["name"] = name,
                    ["type"] = "Microsoft.Commerce/UsageAggregate",
                    ["properties"] = new JObject
                    {
                        ["subscriptionId"] = subscriptionId, ["usageStartTime"] = Midnight(day), ["usageEndTime"] = Midnight(day.AddDays(1)), ["meterId"] = meterId, ["quantity"] = quantity,
                        ["instanceData"] = instanceData.ToString(Formatting.None)
                    }
                });
            }
        }

        /// <summary>A subscription (enabled) that the endpoint lists.</summary>
        public void AddSubscription(string subscriptionId, string displayName)
        {
            lock (_subscriptions)
                _subscriptions.Add(new JObject { ["id"] = "/subscriptions/" + subscriptionId, ["subscriptionId"] = subscriptionId, ["displayName"] = displayName, ["state"] = "Enabled" });
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Serve(ctx); }
                catch (Exception ex) { Reply(ctx, 500, Error("InternalServerError", ex.Message)); }
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || auth.Substring(7).Trim().Length == 0)
            {
                Reply(ctx, 401, Error("AuthenticationFailed", "Authentication failed. The 'Authorization' header is missing."));
                return;
            }
            if (req.HttpMethod == "GET" && Regex.IsMatch(req.Url.AbsolutePath, "^/subscriptions/?$"))
            {
                lock (_subscriptions) Reply(ctx, 200, new JObject { ["value"] = new JArray(_subscriptions) });
                return;
            }
            var gallery = Regex.Match(req.Url.AbsolutePath, @"^/subscriptions/([^/]+)/providers/Microsoft\.Gallery\.Admin/galleryItems/?$", RegexOptions.IgnoreCase);
            if (gallery.Success && req.HttpMethod == "GET")
            {
                lock (_galleryItems) Reply(ctx, 200, new JObject { ["value"] = new JArray(_galleryItems) });
                return;
            }
            if (gallery.Success && req.HttpMethod == "POST")
            {
                AddGalleryItem(ctx, gallery.Groups[1].Value);
                return;
            }
            var route = Regex.Match(req.Url.AbsolutePath, @"^/subscriptions/([^/]+)/providers/(Microsoft\.Commerce/UsageAggregates|Microsoft\.Commerce\.Admin/subscriberUsageAggregates)/?$", RegexOptions.IgnoreCase);
            if (req.HttpMethod != "GET" || !route.Success)
            {
                Reply(ctx, 404, Error("NotFound", "No route for " + req.HttpMethod + " " + req.Url.AbsolutePath));
                return;
            }
            if (!DateTime.TryParse(req.QueryString["reportedStartTime"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var start)
                || !DateTime.TryParse(req.QueryString["reportedEndTime"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var end))
            {
                Reply(ctx, 400, Error("InvalidInput", "reportedStartTime and reportedEndTime are required."));
                return;
            }

            // A subscription's own usage, or (admin) every subscriber's.
            bool all = route.Groups[2].Value.EndsWith("subscriberUsageAggregates", StringComparison.OrdinalIgnoreCase);
            List<JObject> rows;
            lock (_usage)
                rows = _usage.Where(u => (all || string.Equals((string)u["properties"]["subscriptionId"], route.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    && Time(u, "usageStartTime") >= start && Time(u, "usageEndTime") <= end).ToList();
            int.TryParse(req.QueryString["continuationToken"], out var first);
            var page = new JObject { ["value"] = new JArray(rows.Skip(first).Take(PageSize)) };
            if (first + PageSize < rows.Count)
            {
                var query = Regex.Replace(req.Url.Query, @"[?&]continuationToken=[^&]*", "").TrimStart('?', '&');
                page["nextLink"] = $"{req.Url.GetLeftPart(UriPartial.Path)}?{(query.Length > 0 ? query + "&" : "")}continuationToken={first + PageSize}";
            }
            Reply(ctx, 200, page);
        }

        private void AddGalleryItem(HttpListenerContext ctx, string subscriptionId)
        {
            string uri;
            using (var reader = new StreamReader(ctx.Request.InputStream))
                uri = (string)JObject.Parse(reader.ReadToEnd())["galleryItemUri"];
            byte[] package;
            JObject manifest;
            try
            {
                using (var client = new WebClient()) package = client.DownloadData(uri);
                using (var zip = new ZipArchive(new MemoryStream(package)))
                using (var reader = new StreamReader(zip.GetEntry("Manifest.json").Open()))
                    manifest = JObject.Parse(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                Reply(ctx, 400, Error("InvalidGalleryItemUri", $"The gallery item package at '{uri}' could not be read: {ex.Message}"));
                return;
            }
            // The manifest's property names are read regardless of case, as the gallery reads them.
            Func<string, JToken> value = name => manifest.GetValue(name, StringComparison.OrdinalIgnoreCase);
            var identity = $"{value("publisher")}.{value("name")}.{value("version")}";
            var item = new JObject
            {
                ["id"] = $"/subscriptions/{subscriptionId}/providers/Microsoft.Gallery.Admin/galleryItems/{identity}", ["name"] = identity, ["type"] = "Microsoft.Gallery.Admin/galleryItems",
                ["properties"] = new JObject { ["identity"] = identity, ["publisher"] = value("publisher"), ["itemName"] = value("name"), ["version"] = value("version"), ["galleryItemUri"] = uri }
            };
            lock (_galleryItems)
            {
                _galleryItems.RemoveAll(i => (string)i["name"] == identity);
                _galleryItems.Add(item);
                GalleryPackages[identity] = package;
            }
            Reply(ctx, 200, item);
        }

        private static string Midnight(DateTime day) => day.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "T00:00:00+00:00";

        private static DateTime Time(JObject usage, string name) =>
            DateTimeOffset.Parse((string)usage["properties"][name], CultureInfo.InvariantCulture).UtcDateTime;

        private static JObject Error(string code, string message) => new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } };

        private static void Reply(HttpListenerContext ctx, int status, JObject body)
        {
            ctx.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
