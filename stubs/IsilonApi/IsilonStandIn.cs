// Stands in for an Isilon OneFS cluster (none can be had here): answers the REST calls of OneFSRestHelper on
// 127.0.0.1 - directories under /namespace/ (create, list, delete, owner metadata, ACL) and directory quotas under
// /platform/1/quota/quotas (list, create, update, delete) - from what calls create, kept in memory. The root "ifs"
// exists from the start. Every call must carry Basic auth with the one account the cluster was set up with;
// anything else gets 401. Usage counts the directories under a quota's path (inodes); file contents are not kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IsilonApi
{
    public sealed class IsilonStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _authorization;
        private readonly Dictionary<string, JObject> _dirs = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);   // path -> owner, acl
        private readonly List<JObject> _quotas = new List<JObject>();

        /// <summary>The cluster with one account (user, password), listening at http://127.0.0.1:{port}/.</summary>
        public IsilonStandIn(int port, string userName, string password)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + password));
            _dirs["ifs"] = NewDir();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        /// <summary>The directory paths the cluster holds now (e.g. "ifs/sub/share1").</summary>
        public IList<string> Directories { get { lock (this) return _dirs.Keys.ToList(); } }

        /// <summary>The directory quotas the cluster holds now (id, path, enforced, thresholds, usage).</summary>
        public IList<JObject> Quotas { get { lock (this) return _quotas.Select(q => (JObject)q.DeepClone()).ToList(); } }

        /// <summary>A directory's owner and access list as the cluster keeps them.</summary>
        public JObject Acl(string path) { lock (this) return (JObject)_dirs[path.Trim('/')].DeepClone(); }

        private static JObject NewDir() => new JObject { ["owner"] = new JObject { ["name"] = "root", ["type"] = "user" }, ["acl"] = new JArray() };

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { lock (this) Serve(ctx); }
                catch (Exception ex) { Fault(ctx, 500, "AEC_EXCEPTION", ex.Message); }
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            if (req.Headers["Authorization"] != _authorization)
            {
                Fault(ctx, 401, "AEC_UNAUTHORIZED", "Authorization required");
                return;
            }
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath).Trim('/'), method = req.HttpMethod, query = req.Url.Query;
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            var json = body.Length > 0 ? JObject.Parse(body) : new JObject();

            if (path.StartsWith("namespace/"))
                ServeNamespace(ctx, path.Substring("namespace/".Length).Trim('/'), method, query, json);
            else if (path == "platform/1/quota/quotas" || path.StartsWith("platform/1/quota/quotas/"))
                ServeQuotas(ctx, path.Substring("platform/1/quota/quotas".Length).Trim('/'), method, json);
            else
                Fault(ctx, 404, "AEC_NOT_FOUND", "Path not found: " + path);
        }

        private void ServeNamespace(HttpListenerContext ctx, string dir, string method, string query, JObject json)
        {
            var q = ctx.Request.QueryString;
            bool exists = _dirs.TryGetValue(dir, out var entry);
            if (method == "PUT" && !query.Contains("metadata") && !query.Contains("acl"))
            {
                if (exists) { Reply(ctx, 200, new JObject()); return; }
                int slash = dir.LastIndexOf('/');
                if (slash < 0 || !_dirs.ContainsKey(dir.Substring(0, slash)))
                {
                    Fault(ctx, 404, "AEC_NOT_FOUND", "Parent directory of " + dir + " does not exist");
                    return;
                }
                _dirs[dir] = NewDir();
                Reply(ctx, 200, new JObject());
                return;
            }
            if (!exists)
            {
                Fault(ctx, 404, "AEC_NOT_FOUND", "Path not found: " + dir);
                return;
            }
            var children = _dirs.Keys.Where(k => k.StartsWith(dir + "/", StringComparison.OrdinalIgnoreCase)).ToList();
            if (method == "DELETE")
            {
                if (children.Count > 0 && q["recursive"]?.ToLowerInvariant() != "true")
                {
                    Fault(ctx, 409, "AEC_CONFLICT", "Directory not empty: " + dir);
                    return;
                }
                foreach (var k in children.Concat(new[] { dir })) _dirs.Remove(k);
                Reply(ctx, 204, null);
            }
            else if (query.Contains("metadata"))
            {
                if (method == "PUT")
                    foreach (var a in json["attrs"] ?? new JArray())
                        if ((string)a["name"] == "owner")
                            entry["owner"]["name"] = (string)a["op"] == "delete" ? "root" : (string)a["value"];
                Reply(ctx, 200, method == "PUT" ? new JObject() : new JObject { ["attrs"] = new JArray(new JObject { ["name"] = "owner", ["value"] = entry["owner"]["name"] }) });
            }
            else if (query.Contains("acl"))
            {
                if (method == "PUT")
                {
                    if (json["owner"] is JObject owner) entry["owner"] = owner;
                    var acl = (JArray)entry["acl"];
                    if ((string)json["action"] == "replace") acl.RemoveAll();
                    foreach (JObject ace in json["acl"] ?? new JArray())
                    {
                        foreach (var same in acl.Where(e => JToken.DeepEquals(e["trustee"], ace["trustee"])).ToList()) same.Remove();
                        if ((string)ace["op"] != "delete") { ace.Remove("op"); acl.Add(ace); }
                    }
                    Reply(ctx, 200, new JObject());
                    return;
                }
                Reply(ctx, 200, new JObject { ["authoritative"] = "acl", ["owner"] = entry["owner"], ["acl"] = entry["acl"] });
            }
            else
            {
                int limit = int.TryParse(q["limit"], out var l) ? l : 1000;
                // Every listed entry has size 0 and a last_modified of the moment of the request,
                // whereas a real cluster reports each entry's own size and modification time.
                var listed = children.Where(k => k.IndexOf('/', dir.Length + 1) < 0).Take(limit)
                    .Select(k => new JObject { ["name"] = k.Substring(dir.Length + 1), ["size"] = 0, ["owner"] = _dirs[k]["owner"]["name"], ["last_modified"] = DateTime.UtcNow.ToString("R") });
                Reply(ctx, 200, new JObject { ["children"] = new JArray(listed) });
            }
        }

        private void ServeQuotas(HttpListenerContext ctx, string id, string method, JObject json)
        {
            var q = ctx.Request.QueryString;
            string path = q["path"]?.Trim('/');
            if (method == "POST")
            {
                string newPath = ((string)json["path"])?.Trim('/');
                if (newPath == null || !_dirs.ContainsKey(newPath) || _quotas.Any(x => (string)x["path"] == newPath))
                {
                    Fault(ctx, 400, "AEC_BAD_REQUEST", "No directory or a quota already set at " + newPath);
                    return;
                }
                var quota = new JObject
                {
                    ["id"] = Guid.NewGuid().ToString("N"), ["type"] = "directory", ["path"] = newPath, ["include_snapshots"] = false,
                    ["enforced"] = json["enforced"] ?? true, ["thresholds"] = new JObject { ["hard"] = json["thresholds"]?["hard"], ["hard_exceeded"] = false },
                };
                _quotas.Add(quota);
                Reply(ctx, 201, WithUsage(quota));
            }
            else if (method == "PUT")
            {
                var quota = _quotas.FirstOrDefault(x => (string)x["id"] == id);
                if (quota == null) { Fault(ctx, 404, "AEC_NOT_FOUND", "Quota not found: " + id); return; }
                if (json["enforced"] != null && json["enforced"].Type != JTokenType.Null) quota["enforced"] = json["enforced"];
                if (json["thresholds"] is JObject t && t["hard"] != null) quota["thresholds"]["hard"] = t["hard"];
                Reply(ctx, 204, null);
            }
            else if (method == "DELETE")
            {
                int removed = _quotas.RemoveAll(x => (string)x["path"] == path || (string)x["id"] == id);
                if (removed == 0) Fault(ctx, 404, "AEC_NOT_FOUND", "Quota not found: " + (path ?? id));
                else Reply(ctx, 204, null);
            }
            else
            {
                bool recurse = q["recurse_path_children"]?.ToLowerInvariant() == "true";
                var found = _quotas.Where(x => path == null || (string)x["path"] == path
                    || (recurse && ((string)x["path"]).StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)));
                Reply(ctx, 200, new JObject { ["quotas"] = new JArray(found.Select(WithUsage)) });
            }
        }

        private JObject WithUsage(JObject quota)
        {
            var copy = (JObject)quota.DeepClone();
            string path = (string)quota["path"];
            long inodes = _dirs.Keys.Count(k => k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase));
            // Logical and physical usage are always 0, and hard_exceeded stays false from creation
            // on, whereas a real cluster measures the data stored under the path and flags a quota
            // once it passes its hard threshold.
            copy["usage"] = new JObject { ["inodes"] = inodes, ["logical"] = 0, ["physical"] = 0 };
            return copy;
        }

        private static void Fault(HttpListenerContext ctx, int status, string code, string message)
        {
            Reply(ctx, status, new JObject { ["errors"] = new JArray(new JObject { ["code"] = code, ["message"] = message }) });
        }

        private static void Reply(HttpListenerContext ctx, int status, JObject body)
        {
            ctx.Response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToString());
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            ctx.Response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
