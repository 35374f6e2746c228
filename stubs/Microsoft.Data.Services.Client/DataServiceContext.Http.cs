// Stands in for the SPF/VMM server's web face, as the VMM stand-in module (stubs/PowerShellModules/VirtualMachineManager)
// calls it: a service root on 127.0.0.1 also answers plain JSON over HTTP on its port, over the same in-memory store the
// .NET callers see, with the same account (Basic auth). Routes, under the service root's path:
//   GET   /{Set}?Property=value&...   the set's entities whose properties have those values: {"value": [...]}
//   POST  /{Set}                      {Property: value, ...}: a new entity, keyed as SaveChanges keys it
//   PATCH /{Set}?Property=value&...   {Property: value, ...}: sets those properties on the matching entities
// Entities come back with their plain (non-navigation) properties. The first service root on a port starts its listener;
// a port already taken leaves the store without one.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace System.Data.Services.Client
{
    public partial class DataServiceContext
    {
        private static readonly Dictionary<string, Type> ContextTypes = new Dictionary<string, Type>();
        private static readonly Dictionary<int, HttpListener> Listeners = new Dictionary<int, HttpListener>();

        /// <summary>
        /// Nothing in the real WCF Data Services client listens for requests. This stub's listener
        /// serves one request at a time on a background loop. An auth failure in a request becomes
        /// a 401 JSON reply and any other exception a 500, so the loop keeps running.
        /// </summary>
        private static void Listen(Uri serviceRoot)
        {
            if (serviceRoot.Host != "127.0.0.1")
                return;
            var listener = new HttpListener();
            lock (Listeners)
            {
                if (Listeners.ContainsKey(serviceRoot.Port))
                    return;
                Listeners[serviceRoot.Port] = listener;
            }
            try
            {
                listener.Prefixes.Add("http://127.0.0.1:" + serviceRoot.Port + "/");
                listener.Start();
            }
            catch (Exception)
            {
                return;
            }
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext http;
                    try { http = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    try { Serve(http); }
                    catch (DataServiceQueryException ex) { Reply(http, 401, new JObject { ["error"] = ex.InnerException.Message }); }
                    catch (Exception ex) { Reply(http, 500, new JObject { ["error"] = ex.Message }); }
                }
            });
        }

        private static void Serve(HttpListenerContext http)
        {
            HttpListenerRequest request = http.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            int slash = path.LastIndexOf('/');
            string key = ("http://127.0.0.1:" + request.Url.Port + path.Substring(0, slash)).ToLowerInvariant();
            Type contextType;
            lock (Stores)
                ContextTypes.TryGetValue(key, out contextType);
            PropertyInfo set = contextType == null ? null : contextType.GetProperty(path.Substring(slash + 1));
            if (set == null || !set.PropertyType.IsGenericType)
            {
                Reply(http, 404, new JObject { ["error"] = "Resource not found for the segment '" + path + "'." });
                return;
            }
            Type entityType = set.PropertyType.GetGenericArguments()[0];
            var context = (DataServiceContext)Activator.CreateInstance(contextType, new Uri(key));
            string auth = request.Headers["Authorization"] ?? "";
            if (auth.StartsWith("Basic "))
            {
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(new[] { ':' }, 2);
                context.Credentials = new NetworkCredential(pair[0], pair.Length > 1 ? pair[1] : "");
            }
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            JObject values = body.Length > 0 ? JObject.Parse(body) : new JObject();
            if (request.HttpMethod == "POST")
            {
                object entity = Activator.CreateInstance(entityType);
                Fill(entity, values);
                context.AddObject(set.Name, entity);
                context.SaveChanges();
                Reply(http, 201, new JObject { ["value"] = ToJson(entity) });
                return;
            }
            // A query value is compared, ignoring case, to the text of the named property. A name
            // that is no property of the entity compares as empty text. No OData $filter syntax is
            // read.
            List<object> found = context.Items(set.Name).Where(e => entityType.IsInstanceOfType(e) && request.QueryString.AllKeys.All(k =>
                string.Equals(Convert.ToString(entityType.GetProperty(k)?.GetValue(e, null)), request.QueryString[k], StringComparison.OrdinalIgnoreCase))).ToList();
            if (request.HttpMethod == "PATCH")
            {
                foreach (object entity in found)
                {
                    Fill(entity, values);
                    context.UpdateObject(entity);
                }
                context.SaveChanges();
            }
            else if (request.HttpMethod != "GET")
            {
                Reply(http, 405, new JObject { ["error"] = request.HttpMethod + " is not allowed." });
                return;
            }
            Reply(http, 200, new JObject { ["value"] = new JArray(found.Select(ToJson)) });
        }

        private static void Fill(object entity, JObject values)
        {
            foreach (JProperty value in values.Properties())
            {
                PropertyInfo property = entity.GetType().GetProperty(value.Name);
                if (property != null && property.CanWrite)
                    property.SetValue(entity, value.Value.ToObject(property.PropertyType), null);
            }
        }

        private static JObject ToJson(object entity)
        {
            var json = new JObject();
            foreach (PropertyInfo property in entity.GetType().GetProperties())
            {
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(decimal))
                    json[property.Name] = JToken.FromObject(property.GetValue(entity, null) ?? JValue.CreateNull());
            }
            return json;
        }

        private static void Reply(HttpListenerContext http, int status, JObject body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            http.Response.StatusCode = status;
            http.Response.ContentType = "application/json";
            http.Response.OutputStream.Write(bytes, 0, bytes.Length);
            http.Response.Close();
        }
    }
}
