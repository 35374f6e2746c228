// Stands in for a vCenter server's web face, as the PowerCLI stand-in module (stubs/PowerShellModules/
// VMware.VimAutomation.Core) calls it: a server URL on 127.0.0.1 also answers plain HTTP on its port, over the same
// in-memory inventory the VMware.Vim stand-in gives the .NET callers. JSON routes:
//   POST   /session                    Basic auth; the VimClient stand-in's rule (a user name is needed); gives a session id
//   GET    /entities?type=&name=&under= entities of a view type (by name, under an entity), with the vmware-api-session-id header
//   POST   /entities                   {type: Folder|ResourcePool, name, parent}: a new folder or resource pool
//   DELETE /entities/{id}              removes the entity and what lies under it
//   POST   /vms/{id}/clone             {name, folder, pool, datastore}: a new VM made from the VM or template {id}
//   POST   /vms/{id}/power             {state: poweredOn|poweredOff|suspended}
//   PATCH  /vms/{id}                   {numCpu, memoryMB}
// An entity's id is its managed object reference as Type-value (e.g. VirtualMachine-virtualmachine-7).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace VMware.Vim
{
    public partial class VimInventory
    {
        static readonly Type[] ViewTypes = { typeof(Folder), typeof(Datacenter), typeof(ClusterComputeResource), typeof(ResourcePool), typeof(HostSystem), typeof(Datastore), typeof(VirtualMachine) };
        readonly HashSet<string> sessions = new HashSet<string>();
        HttpListener listener;

        /// <summary>Answers HTTP on the port of a 127.0.0.1 server URL; a port already taken leaves the inventory without one.</summary>
        void Listen(Uri uri)
        {
            if (uri.Host != "127.0.0.1") return;
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + uri.Port + "/");
                listener.Start();
                Task.Run(Loop);
            }
            catch (Exception) { listener = null; }
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Serve(ctx); }
                catch (Exception ex) { Reply(ctx, 500, new JObject { ["error"] = ex.Message }); }
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath.Trim('/'), method = req.HttpMethod;
            var body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            var json = body.Length > 0 ? JObject.Parse(body) : new JObject();
            if (path == "session" && method == "POST")
            {
                var auth = req.Headers["Authorization"] ?? "";
                var user = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':')[0] : "";
                if (string.IsNullOrEmpty(user)) { Reply(ctx, 401, new JObject { ["error"] = "Incorrect UserNamePassword" }); return; }
                var session = Guid.NewGuid().ToString("N");
                lock (sessions) sessions.Add(session);
                Reply(ctx, 200, new JObject { ["value"] = session });
                return;
            }
            lock (sessions)
                if (!sessions.Contains(req.Headers["vmware-api-session-id"] ?? ""))
                {
                    Reply(ctx, 401, new JObject { ["error"] = "The session is not authenticated." });
                    return;
                }
            var parts = path.Split('/');
            if (path == "entities" && method == "GET")
            {
                var q = req.QueryString;
                var type = ViewTypes.FirstOrDefault(t => t.Name == q["type"]) ?? typeof(EntityViewBase);
                var under = q["under"] == null ? null : Find(q["under"]);
                var found = All().Where(e => type.IsInstanceOfType(e) && (q["name"] == null || e.Name == q["name"]) && (under == null || IsUnder(e, under.MoRef)));
                Reply(ctx, 200, new JObject { ["value"] = new JArray(found.Select(ToJson)) });
                return;
            }
            if (path == "entities" && method == "POST")
            {
                var parent = Find((string)json["parent"]);
                EntityViewBase made;
                switch ((string)json["type"])
                {
                    case "Folder": made = Add(new Folder { Name = (string)json["name"] }, parent.MoRef); break;
                    case "ResourcePool": made = Add(new ResourcePool { Name = (string)json["name"] }, parent.MoRef); break;
                    default: Reply(ctx, 400, new JObject { ["error"] = "Cannot create a " + json["type"] }); return;
                }
                Reply(ctx, 200, new JObject { ["value"] = ToJson(made) });
                return;
            }
            var entity = parts.Length > 1 ? Find(parts[1]) : null;
            if (entity == null) { Reply(ctx, 404, new JObject { ["error"] = "The object '" + path + "' has already been deleted or has not been completely created" }); return; }
            if (parts[0] == "entities" && method == "DELETE")
            {
                Remove(entity.MoRef);
                Reply(ctx, 204, null);
                return;
            }
            var vm = parts[0] == "vms" ? entity as VirtualMachine : null;
            if (vm == null) { Reply(ctx, 404, new JObject { ["error"] = path + " not found" }); return; }
            var action = parts.Length > 2 ? parts[2] : null;
            if (action == "clone" && method == "POST")
            {
                var copy = new VirtualMachine
                {
                    Name = (string)json["name"],
                    ResourcePool = Find((string)json["pool"])?.MoRef ?? vm.ResourcePool,
                    Datastore = json["datastore"]?.Type == JTokenType.String ? new[] { Find((string)json["datastore"]).MoRef } : vm.Datastore,
                };
                copy.Config.Hardware.NumCPU = vm.Config.Hardware.NumCPU;
                copy.Config.Hardware.MemoryMB = vm.Config.Hardware.MemoryMB;
                copy.Config.Hardware.Device = vm.Config.Hardware.Device.ToArray();
                copy.Summary.Config.GuestFullName = vm.Summary.Config.GuestFullName;
                Add(copy, Find((string)json["folder"])?.MoRef ?? vm.Parent);
                Reply(ctx, 200, new JObject { ["value"] = ToJson(copy) });
            }
            else if (action == "power" && method == "POST")
            {
                vm.Runtime.PowerState = (string)json["state"];
                Reply(ctx, 200, new JObject { ["value"] = ToJson(vm) });
            }
            else if (action == null && method == "PATCH")
            {
                if (json["numCpu"] != null) vm.Config.Hardware.NumCPU = (int)json["numCpu"];
                if (json["memoryMB"] != null) vm.Config.Hardware.MemoryMB = (int)json["memoryMB"];
                Reply(ctx, 200, new JObject { ["value"] = ToJson(vm) });
            }
            else Reply(ctx, 404, new JObject { ["error"] = method + " " + path + " not found" });
        }

        EntityViewBase Find(string id) => id == null ? null : All().FirstOrDefault(e => e.MoRef.ToString() == id);

        JObject ToJson(EntityViewBase e)
        {
            var o = new JObject { ["Id"] = e.MoRef.ToString(), ["Type"] = e.MoRef.Type, ["Name"] = e.Name, ["ParentId"] = e.Parent?.ToString() };
            if (e is VirtualMachine vm)
            {
                o["PowerState"] = vm.Runtime.PowerState;
                o["ResourcePoolId"] = vm.ResourcePool?.ToString();
                o["DatastoreIds"] = new JArray(vm.Datastore.Select(d => d.ToString()));
                o["Template"] = vm.Summary.Config.Template;
                o["NumCpu"] = vm.Config.Hardware.NumCPU;
                o["MemoryMB"] = vm.Config.Hardware.MemoryMB;
            }
            return o;
        }

        static void Reply(HttpListenerContext ctx, int status, JObject body)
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
    }
}
