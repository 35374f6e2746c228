// Stands in for an OpenStack cloud (none can be had here): answers the REST calls of VConnectOpenStackClient on
// 127.0.0.1 - identity (Keystone) on port 80 under /identity, compute (Nova) on 8774, networking (Neutron) on 9696 -
// from what calls create (tokens, projects, servers, key pairs, security groups and rules), kept in memory. The
// cloud's own catalogue (images, flavours, networks) is what its operator adds through AddImage/AddFlavor/AddNetwork.
// Servers are ACTIVE once created; power actions move them between ACTIVE, SHUTOFF and SUSPENDED. The one account is
// the cloud's admin: a server list shows the token's project, a server is read, acted on or deleted by id in any project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace OpenStackApi
{
    public sealed class OpenStackStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _userName, _password;
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();   // token -> project id
        private readonly List<JObject> _projects = new List<JObject>(), _images = new List<JObject>(), _flavors = new List<JObject>(),
            _networks = new List<JObject>(), _servers = new List<JObject>(), _groups = new List<JObject>(), _rules = new List<JObject>();

        /// <summary>The cloud with one account (user, password) and its project; listens on 127.0.0.1 ports 80, 8774 and 9696.</summary>
        public OpenStackStandIn(string userName, string password, string projectId)
        {
            _userName = userName;
            _password = password;
            _projects.Add(new JObject { ["id"] = projectId, ["name"] = projectId });
            foreach (var prefix in new[] { "http://127.0.0.1:80/identity/", "http://127.0.0.1:8774/", "http://127.0.0.1:9696/" })
                _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(Loop);
        }

        public void AddImage(string name) => Add(_images, new JObject { ["name"] = name, ["status"] = "ACTIVE" });
        public void AddFlavor(string name) => Add(_flavors, new JObject { ["name"] = name });
        public void AddNetwork(string name, string projectId) => Add(_networks, new JObject { ["name"] = name, ["project_id"] = projectId });

        /// <summary>The servers the cloud holds now (id, name, status, flavour, image, project).</summary>
        public IList<JObject> Servers { get { lock (this) return _servers.ToList(); } }

        private static JObject Add(List<JObject> list, JObject item)
        {
            lock (list) { item["id"] = item["id"] ?? Guid.NewGuid().ToString(); list.Add(item); }
            return item;
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { lock (this) Serve(ctx); }
                catch (Exception ex) { Reply(ctx, 500, new JObject { ["error"] = ex.Message }); }
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath.Replace("//", "/"), method = req.HttpMethod;
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            var json = body.Length > 0 ? JObject.Parse(body) : new JObject();
            var seg = path.Trim('/').Split('/');
            string Q(string name) => req.QueryString[name];

            if (method == "POST" && path == "/identity/v3/auth/tokens")
            {
                var user = json.SelectToken("auth.identity.password.user");
                if ((string)user?["name"] != _userName || (string)user?["password"] != _password)
                {
                    Reply(ctx, 401, new JObject { ["error"] = new JObject { ["message"] = "The request you have made requires authentication.", ["code"] = 401 } });
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                _tokens[token] = (string)json.SelectToken("auth.scope.project.id") ?? (string)_projects[0]["id"];
                ctx.Response.Headers["X-Subject-Token"] = token;
                Reply(ctx, 201, new JObject { ["token"] = new JObject { ["project"] = new JObject { ["id"] = _tokens[token] } } });
                return;
            }
            if (req.Headers["X-Auth-Token"] == null || !_tokens.TryGetValue(req.Headers["X-Auth-Token"], out var project))
            {
                Reply(ctx, 401, new JObject { ["error"] = "The request you have made requires authentication." });
                return;
            }

            switch (method + " " + string.Join("/", seg.Take(seg[0] == "identity" ? 3 : 2)))
            {
                // identity
                case "GET identity/v3/projects":
                    Reply(ctx, 200, List("projects", _projects.Where(p => Q("name") == null || (string)p["name"] == Q("name")))); return;
                case "POST identity/v3/projects":
                    if (seg.Length == 3) { Reply(ctx, 201, new JObject { ["project"] = Add(_projects, new JObject { ["name"] = json["project"]?["name"] }) }); return; }
                    break;
                case "PUT identity/v3/projects":
                    Reply(ctx, _projects.Any(p => (string)p["id"] == seg[3]) ? 204 : 404, null); return;
                case "GET identity/v3/users":
                    Reply(ctx, 200, List("users", Q("name") == _userName ? new[] { new JObject { ["id"] = "user-" + _userName, ["name"] = _userName } } : new JObject[0])); return;
                case "GET identity/v3/roles":
                    Reply(ctx, 200, List("roles", Q("name") == "admin" || Q("name") == "member" ? new[] { new JObject { ["id"] = "role-" + Q("name"), ["name"] = Q("name") } } : new JObject[0])); return;
                // compute
                case "GET v2.1/images":
                    Reply(ctx, 200, List("images", _images)); return;
                case "GET v2.1/flavors":
                    Reply(ctx, 200, List("flavors", _flavors)); return;
                case "GET v2.1/os-availability-zone":
                    Reply(ctx, 200, new JObject { ["availabilityZoneInfo"] = new JArray(new JObject { ["zoneName"] = "nova", ["zoneState"] = new JObject { ["available"] = true } }) }); return;
                case "GET v2.1/os-hypervisors":
                    Reply(ctx, 200, new JObject { ["hypervisors"] = new JArray() }); return;
                case "POST v2.1/os-keypairs":
                    Reply(ctx, 200, new JObject { ["keypair"] = new JObject { ["name"] = json["keypair"]?["name"], ["public_key"] = "ssh-rsa " + Guid.NewGuid().ToString("N"), ["private_key"] = "-----BEGIN RSA PRIVATE KEY-----" } }); return;
                case "POST v2.1/servers":
                    if (seg.Length == 2) { CreateServer(ctx, json, project); return; }
                    ServerAction(ctx, seg[2], json); return;
                case "GET v2.1/servers":
                    var mine = _servers.Where(s => (string)s["tenant_id"] == project);
                    if (seg.Length == 2)
                        Reply(ctx, 200, List("servers", mine.Where(s => string.IsNullOrEmpty(Q("uuid")) || (string)s["id"] == Q("uuid"))));
                    else
                    {
                        var server = _servers.FirstOrDefault(s => (string)s["id"] == seg[2]);
                        Reply(ctx, server == null ? 404 : 200, server == null ? null : new JObject { ["server"] = server });
                    }
                    return;
                case "DELETE v2.1/servers":
                    Reply(ctx, _servers.RemoveAll(s => (string)s["id"] == seg[2]) > 0 ? 204 : 404, null); return;
                // networking
                case "GET v2.0/networks":
                    Reply(ctx, 200, List("networks", _networks.Where(n => Q("project_id") == null || (string)n["project_id"] == Q("project_id")))); return;
                case "GET v2.0/security-groups":
                    Reply(ctx, 200, List("security_groups", _groups.Where(g => (Q("name") == null || (string)g["name"] == Q("name")) && (Q("project_id") == null || (string)g["project_id"] == Q("project_id"))))); return;
                case "POST v2.0/security-groups":
                    Reply(ctx, 201, new JObject { ["security_group"] = Add(_groups, (JObject)json["security_group"]) }); return;
                case "GET v2.0/security-group-rules":
                    Reply(ctx, 200, List("security_group_rules", _rules.Where(r => Q("security_group_id") == null || (string)r["security_group_id"] == Q("security_group_id")))); return;
                case "POST v2.0/security-group-rules":
                    Reply(ctx, 201, new JObject { ["security_group_rule"] = Add(_rules, (JObject)json["security_group_rule"]) }); return;
            }
            Reply(ctx, 404, new JObject { ["error"] = "No such resource: " + method + " " + path });
        }

        private void CreateServer(HttpListenerContext ctx, JObject json, string project)
        {
            var s = (JObject)json["server"];
            if (!_images.Any(i => (string)i["id"] == (string)s?["imageRef"]) || !_flavors.Any(f => (string)f["id"] == (string)s?["flavorRef"]))
            {
                Reply(ctx, 400, new JObject { ["badRequest"] = new JObject { ["message"] = "Invalid imageRef or flavorRef." } });
                return;
            }
            var server = Add(_servers, new JObject { ["name"] = s["name"], ["status"] = "ACTIVE", ["tenant_id"] = project,
                ["flavor"] = new JObject { ["id"] = s["flavorRef"] }, ["image"] = new JObject { ["id"] = s["imageRef"] }, ["key_name"] = s["key_name"] });
            Reply(ctx, 202, new JObject { ["server"] = new JObject { ["id"] = server["id"] } });
        }

        private void ServerAction(HttpListenerContext ctx, string id, JObject action)
        {
            var server = _servers.FirstOrDefault(s => (string)s["id"] == id);
            var name = action.Properties().FirstOrDefault()?.Name;
            var next = new Dictionary<string, string> { ["os-start"] = "ACTIVE", ["os-stop"] = "SHUTOFF", ["reboot"] = "ACTIVE", ["suspend"] = "SUSPENDED",
                ["resume"] = "ACTIVE", ["resize"] = "VERIFY_RESIZE", ["confirmResize"] = "ACTIVE" };
            if (server == null || name == null || !next.ContainsKey(name)) { Reply(ctx, server == null ? 404 : 400, null); return; }
            if (name == "resize") server["flavor"] = new JObject { ["id"] = action["resize"]?["flavorRef"] };
            server["status"] = next[name];
            Reply(ctx, 202, null);
        }

        private static JObject List(string name, IEnumerable<JObject> items) => new JObject { [name] = new JArray(items) };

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
            _listener.Close();
        }
    }
}
