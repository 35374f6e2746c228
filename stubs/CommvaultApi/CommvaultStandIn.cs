// Stands in for the Commvault web console REST API (no CommServe can be had here): answers the calls of
// CommvaultClient and CommvaultHelper (the agent's and the billing tool's usage reader) on 127.0.0.1, at the
// address its creator gives (e.g. http://127.0.0.1:18751/webconsole/api/), from what calls create, kept in memory:
// backup sets, subclients and their VM content, backup jobs started on a subclient, and backup
// schedules (CreateTask) with their deletion by the qoperation commands. The CommServe's own inventory is what its
// operator adds: clients (the VM pseudo-clients and virtual server agents), storage policies and finished backup jobs.
// The first login of a user name keeps its password; a login with another password gets an answer without a token.
// Every other call must carry a token that a login gave (else 401). Restores (a CreateTask without a schedule
// pattern) and Browse are not kept: they are refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace CommvaultApi
{
    public sealed class CommvaultStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;
        private readonly Dictionary<string, string[]> _users = new Dictionary<string, string[]>();   // user -> password, GUID
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();      // token -> user
        private readonly Dictionary<string, int> _instances = new Dictionary<string, int>();         // client/instance -> id
        private readonly List<JObject> _clients = new List<JObject>(), _policies = new List<JObject>(), _backupsets = new List<JObject>(),
            _subclients = new List<JObject>(), _jobs = new List<JObject>(), _schedules = new List<JObject>();
        private int _nextId = 1;

        /// <summary>The web console API listening at url (http://127.0.0.1:{port}/{path}/).</summary>
        public CommvaultStandIn(string url)
        {
            url = url.TrimEnd('/') + "/";
            _basePath = new Uri(url).AbsolutePath;
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(Loop);
        }

        /// <summary>A client: VMWAREPSEUDOCLIENT (a vCenter) or VIRTUALSERVERPSEUDOCLIENT (a Hyper-V host's agent). Returns its id.</summary>
        public int AddClient(string name, string clientType)
        {
            lock (this)
            {
                var client = new JObject { ["clientId"] = _nextId++, ["clientName"] = name, ["clientEntity"] = new JObject { ["clientType"] = clientType } };
                _clients.Add(client);
                return (int)client["clientId"];
            }
        }

        /// <summary>A storage policy whose primary copy keeps backups for the given days and cycles. Returns its id.</summary>
        public int AddStoragePolicy(string name, int retainDays, int retainCycles)
        {
            lock (this)
            {
                var policy = new JObject { ["storagePolicyName"] = name, ["storagePolicyId"] = _nextId++, ["days"] = retainDays, ["cycles"] = retainCycles };
                _policies.Add(policy);
                return (int)policy["storagePolicyId"];
            }
        }

        /// <summary>A completed full backup job of a client's subclient (made, in the backup set "default", if the client has none of that name). Returns the job id.</summary>
        public int AddJob(string clientName, string subclientName, long sizeOfMediaOnDisk, DateTime start, DateTime end)
        {
            lock (this)
            {
                var subclient = _subclients.FirstOrDefault(s => (string)s["subClientEntity"]["clientName"] == clientName && (string)s["subClientEntity"]["subclientName"] == subclientName);
                if (subclient == null)
                {
                    var client = _clients.Single(c => (string)c["clientName"] == clientName);
                    var backupset = _backupsets.FirstOrDefault(b => (string)b["clientName"] == clientName && (string)b["backupsetName"] == "default")
                        ?? NewBackupset(client, "default", "default", 3);
                    subclient = NewSubclient(backupset, subclientName, null, null);
                }
                return (int)NewJob(subclient, "Completed", "Full", sizeOfMediaOnDisk, start, end)["jobId"];
            }
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { lock (this) Serve(ctx); }
                catch (Exception ex) { Reply(ctx, 500, new JObject { ["errorMessage"] = ex.Message }); }
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath), method = req.HttpMethod;
            path = (path.StartsWith(_basePath) ? path.Substring(_basePath.Length) : path).Trim('/');
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            // Only XML bodies are read here: a JSON body, which the web console API also takes,
            // leaves xml null, so the POST handlers that read it fail with a 500.
            var xml = body.TrimStart().StartsWith("<") ? XElement.Parse(body) : null;
            var q = req.QueryString;
            var seg = path.Split('/');

            if (method == "POST" && path == "Login")
            {
                string name = (string)xml?.Attribute("username") ?? "", password = Encoding.UTF8.GetString(Convert.FromBase64String((string)xml?.Attribute("password") ?? ""));
                if (!_users.ContainsKey(name)) _users[name] = new[] { password, Guid.NewGuid().ToString() };
                if (_users[name][0] != password)
                {
                    Reply(ctx, 200, new JObject { ["errList"] = new JArray(new JObject { ["errLogMessage"] = "Invalid Username or Password", ["errorCode"] = 5 }) });
                    return;
                }
                string token = "QSDK " + Guid.NewGuid().ToString("N");
                _tokens[token] = name;
                Reply(ctx, 200, new JObject { ["token"] = token, ["userGUID"] = _users[name][1] });
                return;
            }
            if (!_tokens.TryGetValue(req.Headers["Authtoken"] ?? "", out var user))
            {
                Reply(ctx, 401, new JObject { ["errorMessage"] = "Access denied" });
                return;
            }
            var subclient = seg.Length > 1 && seg[0] == "Subclient" ? _subclients.FirstOrDefault(s => s["subClientEntity"]["subclientId"].ToString() == seg[1]) : null;
            var job = seg.Length > 1 && seg[0] == "Job" ? _jobs.FirstOrDefault(j => j["jobId"].ToString() == seg[1]) : null;

            if (method == "GET" && (path == "Client/VMPseudoClient" || path == "VSAclientlist"))
                Reply(ctx, 200, path == "VSAclientlist" ? new JObject { ["clients"] = new JArray(_clients) }
                    : new JObject { ["VSPseudoClientsList"] = new JArray(_clients.Select(c => new JObject { ["client"] = c, ["pseudoClient"] = true })) });
            else if (path == "Backupset" && method == "GET")
                Reply(ctx, 200, new JObject { ["backupsetProperties"] = new JArray(_backupsets.Where(b => b["clientId"].ToString() == q["clientId"]).Select(b => new JObject { ["backupSetEntity"] = b })) });
            else if (path == "Backupset" && method == "POST")
            {
                var e = xml.Descendants("entity").First();
                var client = _clients.FirstOrDefault(c => (string)c["clientName"] == (string)e.Attribute("clientName"));
                string error = client == null ? "Client not found: " + e.Attribute("clientName")?.Value
                    : _backupsets.Any(b => (int)b["clientId"] == (int)client["clientId"] && (string)b["backupsetName"] == (string)e.Attribute("backupsetName")) ? "Backup set already exists" : null;
                var backupset = error == null ? NewBackupset(client, (string)e.Attribute("backupsetName"), (string)e.Attribute("instanceName"), (int?)e.Attribute("applicationId") ?? 0) : null;
                Reply(ctx, 200, new JObject { ["response"] = new JArray(error != null ? new JObject { ["errorCode"] = 1, ["errorString"] = error }
                    : new JObject { ["errorCode"] = 0, ["entity"] = new JObject { ["applicationId"] = backupset["applicationId"], ["backupsetId"] = backupset["backupsetId"], ["clientId"] = backupset["clientId"] } }) });
            }
            else if (path == "Subclient" && method == "GET")
                Reply(ctx, 200, new JObject { ["subClientProperties"] = new JArray(_subclients.Where(s => s["subClientEntity"]["clientId"].ToString() == q["clientId"])) });
            else if (path == "Subclient" && method == "POST")
            {
                var p = xml.Element("subClientProperties");
                var e = p.Element("subClientEntity");
                var backupset = _backupsets.FirstOrDefault(b => (string)b["clientName"] == (string)e.Attribute("clientName") && (string)b["backupsetName"] == (string)e.Attribute("backupsetName"));
                var policyId = (string)p.Element("commonProperties")?.Element("storageDevice")?.Element("dataBackupStoragePolicy")?.Attribute("storagePolicyId");
                var policy = _policies.FirstOrDefault(x => x["storagePolicyId"].ToString() == policyId);
                string error = backupset == null ? "Backup set not found: " + e.Attribute("backupsetName")?.Value
                    : _subclients.Any(s => (int)s["subClientEntity"]["backupsetId"] == (int)backupset["backupsetId"] && (string)s["subClientEntity"]["subclientName"] == (string)e.Attribute("subclientName")) ? "Subclient already exists"
                    : policyId != null && policy == null ? "Storage policy not found: " + policyId : null;
                if (error != null)
                {
                    Reply(ctx, 200, new JObject { ["errorCode"] = "1", ["errorMesage"] = error });
                    return;
                }
                subclient = NewSubclient(backupset, (string)e.Attribute("subclientName"), (string)policy?["storagePolicyName"], user);
                SetContent(subclient, p.Element("vmContent"), "OVERWRITE");
                Reply(ctx, 200, new JObject { ["response"] = new JObject { ["errorCode"] = 0, ["entity"] = subclient["subClientEntity"] } });
            }
            else if (seg[0] == "Subclient" && seg.Length == 2 && method == "GET")
                Reply(ctx, 200, subclient != null ? new JObject { ["subClientProperties"] = new JArray(subclient) }
                    : new JObject { ["errors"] = new JArray(new JObject { ["errorCode"] = 2, ["errorMessage"] = "Subclient not found: " + seg[1] }) });
            else if (seg[0] == "Subclient" && subclient == null)
                Reply(ctx, 404, new JObject { ["errorMessage"] = "Subclient not found: " + seg[1] });
            else if (seg[0] == "Subclient" && seg.Length == 2 && method == "DELETE")
            {
                _subclients.Remove(subclient);
                Reply(ctx, 200, new JObject { ["response"] = new JArray(new JObject { ["errorCode"] = 0, ["entity"] = subclient["subClientEntity"] }) });
            }
            else if (seg[0] == "Subclient" && seg.Length == 2 && method == "POST")
            {
                var p = xml.Element("subClientProperties");
                if (p.Element("vmContent") != null) SetContent(subclient, p.Element("vmContent"), (string)p.Element("vmContentOperationType") ?? "OVERWRITE");
                var state = (string)p.Element("commonProperties")?.Element("activityControlState");
                if (state != null) subclient["commonProperties"]["enableBackup"] = state == "2";
                Reply(ctx, 200, new JObject { ["response"] = new JArray(new JObject { ["errorCode"] = 0, ["entity"] = subclient["subClientEntity"] }) });
            }
            else if (seg[0] == "Subclient" && path.EndsWith("/content") && method == "PUT")
            {
                SetContent(subclient, xml, "OVERWRITE");
                Reply(ctx, 200, new JObject { ["response"] = new JObject { ["errorCode"] = 0, ["entity"] = subclient["subClientEntity"] } });
            }
            else if (seg[0] == "Subclient" && path.EndsWith("/action/backup") && method == "POST")
            {
                // This job stays Running with a size of 0 because nothing here moves it on,
                // whereas a job on a CommServe goes on to finish or fail.
                var started = NewJob(subclient, "Running", "Full", 0, DateTime.UtcNow, DateTime.UtcNow);
                subclient["commonProperties"]["lastBackupTime"] = started["jobStartTime"];
                Reply(ctx, 200, new JObject { ["taskId"] = _nextId++, ["jobIds"] = new JArray(started["jobId"].ToString()) });
            }
            else if (path == "Job" && method == "GET")
            {
                long from = Unix(q["fromTime"], 0, long.MinValue), to = Unix(q["toTime"], 1, long.MaxValue);
                var found = _jobs.Where(j => (q["jobFilter"] == null || string.Equals((string)j["jobType"], q["jobFilter"], StringComparison.OrdinalIgnoreCase))
                    && (q["clientId"] == null || j["subclient"]["clientId"].ToString() == q["clientId"]) && (q["subclientId"] == null || j["subclient"]["subclientId"].ToString() == q["subclientId"])
                    && (long)j["jobStartTime"] >= from && (long)j["jobStartTime"] < to).ToList();
                int offset = int.TryParse(req.Headers["offset"], out var o) ? o : 0, limit = int.TryParse(req.Headers["Limit"], out var l) ? l : int.MaxValue;
                Reply(ctx, 200, new JObject { ["totalRecordsWithoutPaging"] = found.Count, ["jobs"] = new JArray(found.Skip(offset).Take(limit).Select(j => new JObject { ["jobSummary"] = j })) });
            }
            else if (seg[0] == "Job" && job == null)
                Reply(ctx, 404, new JObject { ["errorMessage"] = "Job not found: " + seg[1] });
            else if (seg[0] == "Job" && seg.Length == 2 && method == "GET")
                Reply(ctx, 200, new JObject { ["totalRecordsWithoutPaging"] = 1, ["jobs"] = new JArray(new JObject { ["jobSummary"] = job }) });
            else if (seg[0] == "QCommand" && method == "POST")
                Command(ctx, path.Substring("QCommand/".Length));
            else if (path == "CreateTask" && method == "POST")
                CreateSchedule(ctx, xml.Element("taskInfo"));
            else if (seg[0] == "Schedules" && method == "GET")
            {
                var schedule = seg.Length == 2 ? _schedules.FirstOrDefault(s => s["task"]["taskId"].ToString() == seg[1]) : null;
                if (seg.Length == 1) Reply(ctx, 200, new JObject { ["taskDetail"] = new JArray(_schedules) });
                else if (schedule == null) Reply(ctx, 404, new JObject { ["errorMessage"] = "Schedule not found: " + seg[1] });
                else Reply(ctx, 200, new JObject { ["taskInfo"] = new JObject { ["associations"] = schedule["associations"], ["task"] = schedule["task"] } });
            }
            else if (seg[0] == "StoragePolicy" && method == "GET")
            {
                var policy = seg.Length == 2 ? _policies.FirstOrDefault(x => x["storagePolicyId"].ToString() == seg[1]) : null;
                if (seg.Length == 1) Reply(ctx, 200, new JObject { ["policies"] = new JArray(_policies.Select(x => new JObject { ["storagePolicyName"] = x["storagePolicyName"], ["storagePolicyId"] = x["storagePolicyId"] })) });
                else if (policy == null) Reply(ctx, 404, new JObject { ["errorMessage"] = "Storage policy not found: " + seg[1] });
                else Reply(ctx, 200, new JObject
                {
                    ["storagePolicy"] = new JObject { ["storagePolicyName"] = policy["storagePolicyName"], ["storagePolicyId"] = policy["storagePolicyId"] },
                    ["copy"] = new JArray(new JObject { ["retentionRules"] = new JObject { ["retainBackupDataForDays"] = policy["days"], ["retainBackupDataForCycles"] = policy["cycles"] } })
                });
            }
            else
                Reply(ctx, 404, new JObject { ["errorMessage"] = "Not found: " + method + " " + path });
        }

        // qoperation execute -optype delete -subtaskName "name" and execscript -sn DeleteScheduleTemplate.sql -si "name": the schedule goes.
        private void Command(HttpListenerContext ctx, string command)
        {
            var args = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(command, "-(\\w+)(?:\\s+(\"[^\"]*\"|[^-\\s]\\S*))?"))
                args[m.Groups[1].Value] = m.Groups[2].Value.Trim('"');
            // Only these two command forms are understood; any other qoperation, which a CommServe
            // would run, gets a 400 here.
            if ((command.StartsWith("qoperation execute") && args.TryGetValue("optype", out var op) && op == "delete" && args.TryGetValue("subtaskName", out var name))
                || (command.StartsWith("qoperation execscript") && args.TryGetValue("sn", out var script) && script == "DeleteScheduleTemplate.sql" && args.TryGetValue("si", out name)))
            {
                bool deleted = _schedules.RemoveAll(s => s["subTasks"].Any(t => (string)t["subTask"]["subTaskName"] == name)) > 0;
                Reply(ctx, 200, deleted ? new JObject { ["errorCode"] = 0 } : new JObject { ["errorCode"] = 1, ["errorMessage"] = "Schedule not found: " + name });
            }
            else
                Reply(ctx, 400, new JObject { ["errorMessage"] = "Command not supported: " + command });
        }

        private void CreateSchedule(HttpListenerContext ctx, XElement info)
        {
            var sub = info?.Element("subTasks");
            var pattern = sub?.Element("pattern");
            var associations = info?.Elements("associations").Select(Attributes).ToList();
            var unknown = associations?.FirstOrDefault(a => !_subclients.Any(s => s["subClientEntity"]["subclientId"].ToString() == a["subclientId"]?.ToString()));
            if (pattern == null || unknown != null)
            {
                Reply(ctx, 400, new JObject { ["errorMessage"] = pattern == null ? "Only backup schedules are kept" : "Subclient not found: " + unknown["subclientId"] });
                return;
            }
            string freq = (string)pattern.Attribute("freq_type");
            var schedule = new JObject
            {
                ["task"] = new JObject { ["taskId"] = _nextId++ },
                ["associations"] = new JArray(associations),
                ["subTasks"] = new JArray(new JObject
                {
                    ["subTask"] = new JObject { ["subTaskName"] = (string)sub.Element("subTask")?.Attribute("subTaskName") },
                    ["pattern"] = new JObject
                    {
                        ["active_start_time"] = TimeSpan.TryParse((string)pattern.Attribute("active_start_time"), out var time) ? (int)time.TotalSeconds : 0,
                        ["freq_type"] = int.TryParse(freq, out var code) ? code : 0,
                        ["freq_interval"] = (int?)pattern.Attribute("freq_interval") ?? 0,
                        ["freq_relative_interval"] = (int?)pattern.Attribute("freq_relative_interval") ?? 0,
                    },
                    ["options"] = new JObject { ["backupOpts"] = new JObject { ["mediaOpt"] = new JObject { ["numberofDays"] =
                        (int?)sub.Element("options")?.Element("backupOpts")?.Element("mediaOpt")?.Attribute("numberofDays") ?? 0 } } },
                }),
            };
            _schedules.Add(schedule);
            Reply(ctx, 200, new JObject { ["taskId"] = schedule["task"]["taskId"], ["JobIds"] = new JArray() });
        }

        private JObject NewBackupset(JObject client, string name, string instanceName, int applicationId)
        {
            string instance = client["clientId"] + "/" + instanceName;
            if (!_instances.ContainsKey(instance)) _instances[instance] = _nextId++;
            var backupset = new JObject { ["clientId"] = client["clientId"], ["clientName"] = client["clientName"], ["applicationId"] = applicationId,
                ["instanceId"] = _instances[instance], ["instanceName"] = instanceName, ["backupsetId"] = _nextId++, ["backupsetName"] = name };
            _backupsets.Add(backupset);
            return backupset;
        }

        private JObject NewSubclient(JObject backupset, string name, string storagePolicyName, string owner)
        {
            var entity = (JObject)backupset.DeepClone();
            entity["subclientId"] = _nextId++;
            entity["subclientName"] = name;
            var subclient = new JObject
            {
                ["subClientEntity"] = entity,
                ["commonProperties"] = new JObject { ["enableBackup"] = true, ["nextBackupTime"] = 0, ["lastBackupTime"] = 0,
                    ["storageDevice"] = new JObject { ["performanceMode"] = new JObject { ["perfSPName"] = storagePolicyName } },
                    ["security"] = new JObject { ["clientOwners"] = owner == null ? new JArray() : new JArray(owner) } },
                ["vmContent"] = new JObject { ["children"] = new JArray() },
            };
            _subclients.Add(subclient);
            return subclient;
        }

        // ADD puts the children in (replacing one with the same id), DELETE takes them out, anything else replaces them all.
        private static void SetContent(JObject subclient, XElement content, string operation)
        {
            var children = (JArray)subclient["vmContent"]["children"];
            if (operation != "ADD" && operation != "DELETE") children.RemoveAll();
            foreach (var child in content?.Elements("children") ?? Enumerable.Empty<XElement>())
            {
                string id = (string)child.Attribute("id") ?? (string)child.Attribute("name"), name = (string)child.Attribute("name") ?? id;
                foreach (var same in children.Where(c => (string)c["id"] == id).ToList()) same.Remove();
                if (operation != "DELETE") children.Add(new JObject { ["name"] = name, ["displayName"] = (string)child.Attribute("displayName") ?? name, ["id"] = id });
            }
        }

        private JObject NewJob(JObject subclient, string status, string level, long sizeOfMediaOnDisk, DateTime start, DateTime end)
        {
            var e = subclient["subClientEntity"];
            var job = new JObject
            {
                ["jobId"] = _nextId++, ["jobType"] = "Backup", ["status"] = status, ["backupLevelName"] = level, ["subclientName"] = e["subclientName"],
                ["subclient"] = new JObject { ["subclientId"] = e["subclientId"], ["clientId"] = e["clientId"], ["instanceName"] = e["instanceName"], ["backupsetName"] = e["backupsetName"] },
                ["sizeOfMediaOnDisk"] = sizeOfMediaOnDisk, ["jobStartTime"] = Unix(start), ["lastUpdateTime"] = Unix(end),
            };
            _jobs.Add(job);
            return job;
        }

        private static JObject Attributes(XElement e) => new JObject(e.Attributes().Select(a =>
            new JProperty(a.Name.LocalName, a.Name.LocalName.EndsWith("Id") && long.TryParse(a.Value, out var n) ? (JToken)n : a.Value)));

        private static long Unix(DateTime time) => new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds();

        // A day (d-M-yyyy) as seconds since 1970, plus some days; the fallback when none is given.
        private static long Unix(string day, int addDays, long fallback) =>
            DateTime.TryParseExact(day, "d-M-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? Unix(d.AddDays(addDays)) : fallback;

        private static void Reply(HttpListenerContext ctx, int status, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            ctx.Response.StatusCode = status;
            // Every reply is JSON whatever the request's Accept header says, while the web console
            // API answers in XML unless JSON is asked for.
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
