/*
 * Talks to an Isilon OneFS cluster over its REST interface, using JSON bodies and Basic
 * authentication. RestHelperBase holds the endpoint, the credentials and a lazily created
 * HttpClient, and resolves each relative path against the base endpoint before sending GET, POST,
 * PUT or DELETE. OneFSRestHelper supplies the client and a shared JSON formatter, and builds the
 * "platform/1/quota" and "namespace/" paths for quotas, directories, metadata attributes and ACLs.
 * Every response passes through EnsureSucessStatusCode before its body is read, so a failed call
 * surfaces as an exception rather than a default value.
 */
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services
{
    /// <summary>
    /// Adds OneFS URL building and error parsing on top of RestHelperBase; each instance keeps its
    /// own HttpClient, but all instances share one formatter.
    /// </summary>
    public class OneFSRestHelper : RestHelperBase
    {
        /// <summary>
        /// Static, so the formatter built on the first GetFormatter call is reused by every
        /// OneFSRestHelper instance.
        /// </summary>
        static MediaTypeFormatter _formatter;
        public OneFSRestHelper(Uri baseEndpoint, string userName, string password, TimeSpan? timeout = null)
            : base(baseEndpoint, userName, password, timeout)
        {
        }

        /// <summary>
        /// Called once per instance by the base HttpClient property. The Authorization header
        /// carries "userName:password" encoded as ASCII and then Base64, the standard Basic scheme,
        /// and goes with every request; characters outside ASCII become '?' before encoding.
        /// </summary>
        protected override HttpClient GetHttpClient(Uri baseEndpoint, string userName, string password, TimeSpan? timeout = null)
        {
            var pair = string.Format("{0}:{1}", userName, password);

            var bytes = Encoding.ASCII.GetBytes(pair);
            var base64pair = Convert.ToBase64String(bytes);
            var client = new HttpClient();
            // Clearing first leaves Accept and Authorization as the only default headers.
            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64pair);
            // Without a timeout, the HttpClient keeps its own default.
            if (timeout != null)
            {
                client.Timeout = timeout.Value;
            }

            return client;
        }

        protected override MediaTypeFormatter GetFormatter()
        {
            if (_formatter != null)
            {
                return _formatter;
            }

            _formatter = CreateDefaultJsonFormatter();

            return _formatter;
        }

        protected override List<MediaTypeFormatter> GetFormatters()
        {
            // ReadAsAsync picks from this one-element list, so response bodies are always read as
            // JSON with the same settings used for writing.
            return new List<MediaTypeFormatter>() { GetFormatter() };
        }

        /// <summary>
        /// Lists directory quotas with no path filter. A bool in string.Format becomes "True" or
        /// "False", so by default the query reads recurse_path_children=True.
        /// </summary>
        public async Task<IsilonDirectoryQuotas> GetDirQuotas(bool isRecurse = true)
        {
            var url = string.Format("platform/1/quota/quotas?type=directory&recurse_path_children={0}", isRecurse);
            return await this.Get<IsilonDirectoryQuotas>(url);
        }

        /// <summary>
        /// Same query limited to one path, which is escaped as a whole, so "/ifs/data" is sent as
        /// "%2Fifs%2Fdata". Recursion into child paths is off by default here, unlike the overload
        /// without a path.
        /// </summary>
        public async Task<IsilonDirectoryQuotas> GetDirQuotas(string path, bool isRecurse = false)
        {
            var url = string.Format("platform/1/quota/quotas?type=directory&path={0}&recurse_path_children={1}", Uri.EscapeDataString(path), isRecurse);
            return await this.Get<IsilonDirectoryQuotas>(url);
        }

        /// <summary>
        /// Deletes every directory quota matching the escaped path in one call; no quota id is
        /// needed.
        /// </summary>
        public async Task DeleteDirQuotas(string path)
        {
            await this.Delete(string.Concat("platform/1/quota/quotas?type=directory&path=", Uri.EscapeDataString(path)));
        }

        /// <summary>
        /// Sends the quota as the POST body and reads the reply back as the same type.
        /// </summary>
        public async Task<IsilonDirectoryQuota> CreateDirQuotas(IsilonDirectoryQuota quota)
        {
            var url = "platform/1/quota/quotas";
            return await this.Post<IsilonDirectoryQuota>(quota, url);
        }

        /// <summary>
        /// The id is saved for the URL and then nulled, along with the fields below. The formatter
        /// omits null values under IgnoreAndPopulate, so these fields are left out of the PUT body.
        /// The caller's object is changed in place, and thresholds must not be null.
        /// </summary>
        public async Task UpdateDirQuotas(IsilonDirectoryQuotaWithUsage quota)
        {
            var quotaId = quota.id;
            quota.id = null;

            quota.include_snapshots = null;
            quota.type = null;
            quota.path = null;
            quota.thresholds.hard_exceeded = null;
            quota.usage = null;

            var path = "platform/1/quota/quotas/" + quotaId;
            await this.Put<IsilonDirectoryQuotaWithUsage>(quota, path);
        }

        /// <summary>
        /// Probes the path by listing up to 10 children. Any exception yields false, including
        /// authentication or network failures as well as not found.
        /// </summary>
        public async Task<bool> IsExists(string path)
        {
            try
            {
                await this.GetChildren(path, 10);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Builds one SharedFolderOut per returned child, up to limit. RootUNC is "/" + path + "/"
        /// + name, so path "ifs/data" and child "proj" give "/ifs/data/proj".
        /// </summary>
        public async Task<List<SharedFolderOut>> ListFolders(string path, int limit = 10)
        {
            var items = this.GetChildren(path, limit).Result;

            var folders = new List<SharedFolderOut>();
            items.children.ForEach((i) => {
                folders.Add(new SharedFolderOut
                {
                    Name = i.name,
                    RootUNC = string.Concat("/", path, "/", i.name),
                    Size = i.size,
                    Owner = i.owner,
                    LastModified = i.last_modified,
                });
            });

            return folders;
        }

        /// <summary>
        /// Returns only the names of up to limit children, with no type filter applied.
        /// </summary>
        public async Task<List<string>> ListFiles(string path, int limit = 10)
        {
            var items = await this.GetChildren(path, limit);
            return items.children.Select(i => i.name).ToList();
        }

        /// <summary>
        /// Lists the children of dirPath under the namespace API and requests size, owner and
        /// last_modified so that ListFolders can fill those fields. dirPath is inserted without
        /// escaping, so it must already be valid inside a URL.
        /// </summary>
        public async Task<ChildItems> GetChildren(string dirPath, int limit = 10)
        {
            return await this.Get<ChildItems>(string.Concat("namespace/", dirPath, "?limit=", limit, "&detail=size,owner,last_modified"));
        }

        /// <summary>
        /// Same listing, filtered by the caller's type value and without the extra detail fields.
        /// </summary>
        public async Task<ChildItems> GetChildren(string dirPath, string type, int limit = 10)
        {
            return await this.Get<ChildItems>(string.Concat("namespace/", dirPath, "?limit=", limit, "&type=", type));
        }

        /// <summary>
        /// Sends an empty PUT with x-isi-ifs-target-type set to container, which asks the namespace
        /// API to create a directory rather than a file at dirPath.
        /// </summary>
        public async Task CreateDir(string dirPath)
        {
            var headers = new Dictionary<string, string>();
            headers.Add("x-isi-ifs-target-type", "container");
            await this.Put("namespace/" + dirPath, headers);
        }

        public async Task DeleteDir(string dirPath)
        {
            await this.Delete("namespace/" + dirPath);
        }



        /// <summary>
        /// The ?metadata query returns the attribute list instead of the directory contents.
        /// </summary>
        public async Task<IsilonDirectoryAttributes> GetDirAttributes(string dirPath)
        {
            return await this.Get<IsilonDirectoryAttributes>("namespace/" + dirPath + "?metadata");
        }

        /// <summary>
        /// Returns the value of the first attribute named exactly "owner", or null when there is
        /// none. The "is var" pattern always matches, so only the null check decides.
        /// </summary>
        public async Task<string> GetDirOwnerAttribute(string dirPath)
        {
            var attributes = await this.Get<IsilonDirectoryAttributes>("namespace/" + dirPath + "?metadata");
            if (attributes.attrs.FirstOrDefault(a => a.name == "owner") is var ownerAttribute && ownerAttribute != null)
            {
                return ownerAttribute.value;
            }
            return null;
        }

        /// <summary>
        /// Sends a replace action with one owner attribute whose op is delete; ns is null and so is
        /// omitted by the formatter. The empty header dictionary selects the Put overload that goes
        /// through Send.
        /// </summary>
        public async Task ClearDirOwnerAttribute(string dirPath, string owner)
        {
            var headers = new Dictionary<string, string>();
            var setAttributes = new IsilonDirectoryAttributes();
            setAttributes.attrs.Add(new IsilonDirectoryAttribute { name = "owner", value = owner, op="delete", ns=null });
            var setAttributesFinal = new SetIsilonDirectoryAttributes
            {
                action = "replace",
                attrs = setAttributes.attrs
            };
            await this.Put<SetIsilonDirectoryAttributes>(setAttributesFinal, "namespace/" + dirPath + "?metadata", headers);
        }

        /// <summary>
        /// Same request as ClearDirOwnerAttribute, but with op update instead of delete.
        /// </summary>
        public async Task SetOwnerAttribute(string dirPath, string owner)
        {
            var headers = new Dictionary<string, string>();
            var setAttributes = new IsilonDirectoryAttributes();
            setAttributes.attrs.Add(new IsilonDirectoryAttribute { name = "owner", value = owner, op = "update", ns = null });
            var setAttributesFinal = new SetIsilonDirectoryAttributes
            {
                action = "replace",
                attrs = setAttributes.attrs
            };
            await this.Put<SetIsilonDirectoryAttributes>(setAttributesFinal, "namespace/" + dirPath + "?metadata", headers);
        }

        /// <summary>
        /// The ?acl query reads the directory ACL in the same type that SetDirOwnerAcl sends.
        /// </summary>
        public async Task<SetIsilonDirectoryAcl> GetDirAcl(string dirPath)
        {
            return await this.Get<SetIsilonDirectoryAcl>("namespace/" + dirPath + "?acl");
        }

        /// <summary>
        /// DirOwnerAclComputer.GetIsilonDirectoryAcl builds the ACL body from the owner identity
        /// and the identities to add and remove; the body is then PUT to the directory's ?acl
        /// resource.
        /// </summary>
        public async Task SetDirOwnerAcl(string dirPath, string ownerIdenity, DirAclIdentities identitiesToAdd, DirAclIdentities identitiesToRemove)
        {
            var acl = DirOwnerAclComputer.GetIsilonDirectoryAcl(ownerIdenity, identitiesToAdd, identitiesToRemove);

            var path = "namespace/" + dirPath + "?acl";
            var headers = new Dictionary<string, string>();

            // This JSON uses JsonConvert defaults and is only for the log. The body actually sent
            // is written by the shared formatter, which drops default values and writes enums as
            // strings, so the two can differ.
            var data = JsonConvert.SerializeObject(acl);
            EventLogLogger.LogInfo(string.Format("OneFSRestHelper.SetDirOwnerAcl - Path: {0}\nACL Json:\n{1}", path, data));

            await this.Put<SetIsilonDirectoryAcl>(acl, path, headers);
        }

        /// <summary>
        /// Fixes the base class's generic error type to IsilonErrors.
        /// </summary>
        protected bool IsSucessStatusCode(HttpResponseMessage response, out string message, out IsilonErrors errors)
        {
            return base.IsSucessStatusCode(response, out message, out errors);
        }
        /// <summary>
        /// Turns a failed response into one of three exceptions. A parsed OneFS error list with any
        /// not-found entry gives RESTObjectNotFoundException. A parsed list without one gives
        /// RESTFaultException listing the codes and messages. Anything else falls back to
        /// RESTFaultException carrying the raw body.
        /// </summary>
        protected override void EnsureSucessStatusCode(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // toThrow marks the exceptions raised on purpose inside the try, so the catch
                // below rethrows them and swallows only parse failures.
                bool toThrow = false;
                bool isNotFound = false;

                try
                {
                    var obj = response.Content.ReadAsAsync<IsilonErrors>(GetFormatters()).Result;
                    var sb = new StringBuilder();
                    sb.AppendLine("Received Fault.");


                    // A null body or an empty errors list skips to the raw-body fallback. A null
                    // errors list does too, through the NullReferenceException caught below.
                    if (obj != null && obj.errors.Count > 0)
                    {
                        foreach (var e in obj.errors)
                        {
                            sb.AppendFormat("Code: {0}{1}", e.code, Environment.NewLine);
                            sb.AppendFormat("Message: {0}{1}", e.message, Environment.NewLine);

                            // One not-found entry among several errors is enough to make the whole
                            // fault a not-found exception.
                            if (e.IsNotFound())
                            {
                                isNotFound = true;
                            }
                        }
                        toThrow = true;

                        if (isNotFound)
                        {
                            // Response holds the parsed error list re-serialized as JSON, not the
                            // raw body text.
                            throw new RESTObjectNotFoundException(sb.ToString())
                            {
                                Response = JsonConvert.SerializeObject(obj)
                            };
                        }
                        else
                        {
                            throw new RESTFaultException(sb.ToString())
                            {
                                Response = JsonConvert.SerializeObject(obj)
                            };
                        }
                    }
                }
                catch (Exception)
                {
                    if (toThrow)
                    {
                        throw;
                    }
                }

                // Reached when the body did not yield a non-empty error list; the raw text becomes
                // both the message and Response.
                var msg = response.Content.ReadAsStringAsync().Result;
                throw new RESTFaultException(msg)
                {
                    Response = msg
                };
            }
        }
    }

    /// <summary>
    /// Holds the endpoint and credentials and wraps HttpClient with send helpers. Subclasses supply
    /// the client and formatter, and may override EnsureSucessStatusCode, which every helper calls
    /// before reading a response.
    /// </summary>
    public abstract class RestHelperBase
    {
        private readonly string userName;
        private readonly string password;
        private readonly TimeSpan? timeout;

        /// <summary>
        /// Created on first access to HttpClient and reused for the life of this object; nothing
        /// here disposes it.
        /// </summary>
        private HttpClient _httpClient;

        protected abstract HttpClient GetHttpClient(Uri baseEndpoint, string userName, string password, TimeSpan? timeout = null);

        protected abstract MediaTypeFormatter GetFormatter();

        protected abstract List<MediaTypeFormatter> GetFormatters();

        public Uri BaseEndpoint { get; private set; }

        /// <summary>
        /// Credentials and timeout are read only when the client is first built, so later changes
        /// would have no effect on it.
        /// </summary>
        protected HttpClient HttpClient
        {
            get
            {
                if (_httpClient != null)
                {
                    return _httpClient;
                }

                _httpClient = GetHttpClient(BaseEndpoint, userName, password, timeout);

                return _httpClient;
            }
        }

        /// <summary>
        /// ServicePointManager holds one callback for the whole process, and every new instance
        /// reassigns it. The assignment comes before the null check, so it takes effect even when
        /// the constructor throws.
        /// </summary>
        protected RestHelperBase(Uri baseEndpoint, string userName, string password, TimeSpan? timeout = null)
        {
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            if (baseEndpoint == null)
            {
                throw new ArgumentNullException("baseEndpoint");
            }

            this.BaseEndpoint = baseEndpoint;
            this.userName = userName;
            this.password = password;
            this.timeout = timeout;
        }

        /// <summary>
        /// Logs the body using the formatter's own serializer settings, so the log matches what is
        /// sent. It then POSTs, logs the status and reason, checks for failure, and reads the reply
        /// as the same type T that was sent.
        /// </summary>
        public async Task<T> Post<T>(T group, string path)
        {
            var finalUri = new Uri(this.BaseEndpoint, path);
            var formatter = GetFormatter();

            if (formatter is JsonMediaTypeFormatter jsonMediaTypeFormatter)
            {
                var json = JsonConvert.SerializeObject(group, jsonMediaTypeFormatter.SerializerSettings);
                EventLogLogger.LogWarning(string.Format("RestHelperBase - POSTing to {0}. Request body:\n{1}", finalUri.AbsoluteUri, json));
            }

            using (var response = await this.HttpClient.PostAsync(finalUri.AbsoluteUri, group, formatter))
            {
                EventLogLogger.LogWarning(string.Format("RestHelperBase - POSTed to {0}. Response code: {1} Reason Phrase: {2}", finalUri.AbsoluteUri, response.StatusCode, response.ReasonPhrase));
                this.EnsureSucessStatusCode(response);
                return await response.Content.ReadAsAsync<T>(this.GetFormatters());
            }
        }

        /// <summary>
        /// PUT with separate request and response types: the body is written as T and, after the
        /// status check, the reply is read as K.
        /// </summary>
        public async Task<K> Put<T, K>(T group, string path)
        {
            var finalUri = new Uri(this.BaseEndpoint, path);

            using (var response = await this.HttpClient.PutAsync(finalUri.AbsoluteUri, group, GetFormatter()))
            {
                this.EnsureSucessStatusCode(response);

                return await response.Content.ReadAsAsync<K>(this.GetFormatters());
            }
        }

        /// <summary>
        /// PUT that checks only the status and ignores any response body.
        /// </summary>
        public async Task Put<T>(T group, string path)
        {
            var finalUri = new Uri(this.BaseEndpoint, path);

            using (var response = await this.HttpClient.PutAsync(finalUri.AbsoluteUri, group, GetFormatter()))
            {
                this.EnsureSucessStatusCode(response);
            }
        }

        /// <summary>
        /// These header-taking overloads go through Send. customHeaders must not be null, because
        /// Send enumerates it.
        /// </summary>
        public async Task Post<T>(T obj, string path, IDictionary<string, string> customHeaders)
        {
            await this.Send<T>(obj, path, customHeaders, HttpMethod.Post);
        }

        public async Task Put<T>(T obj, string path, IDictionary<string, string> customHeaders)
        {
            await this.Send<T>(obj, path, customHeaders, HttpMethod.Put);
        }

        /// <summary>
        /// Builds the request by hand, rather than using PostAsync or PutAsync, so that custom
        /// headers can be attached.
        /// </summary>
        public async Task Send<T>(T obj, string path, IDictionary<string, string> customHeaders, HttpMethod method)
        {
            var finalUri = new Uri(this.BaseEndpoint, path);

            var content = new ObjectContent<T>(obj, GetFormatter());

            var request = new HttpRequestMessage()
            {
                RequestUri = finalUri,
                Method = method,
                Content = content
            };

            foreach (var entry in customHeaders)
            {
                // These are request headers, so HttpRequestHeaders.Add rejects content header
                // names such as Content-Type.
                request.Headers.Add(entry.Key, entry.Value);
            }

            using (var response = await this.HttpClient.SendAsync(request))
            {
                this.EnsureSucessStatusCode(response);
            }
        }

        public async Task Put(string path, IDictionary<string, string> customHeaders)
        {
            await this.Send(path, customHeaders, HttpMethod.Put);
        }

        /// <summary>
        /// Body-less variant used by CreateDir: only the method, URI and custom headers are sent.
        /// </summary>
        public async Task Send(string path, IDictionary<string, string> customHeaders, HttpMethod method)
        {
            var finalUri = new Uri(this.BaseEndpoint, path);

            var request = new HttpRequestMessage()
            {
                RequestUri = finalUri,
                Method = method
            };

            foreach (var entry in customHeaders)
            {
                request.Headers.Add(entry.Key, entry.Value);
            }

            using (var response = (Task.Run(() => { return HttpClient.SendAsync(request); })).Result)
            {
                this.EnsureSucessStatusCode(response);
            }
        }

        /// <summary>
        /// A null or empty path is rejected before any request. CreateRequest accepts either an
        /// absolute URL or a path relative to BaseEndpoint.
        /// </summary>
        public async Task<T> Get<T>(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception("path can not be empty.");
            }
            
            using (var request = CreateRequest(HttpMethod.Get, path))
            {
                var finalUri = request.RequestUri;

                EventLogLogger.LogWarning(string.Format("RestHelperBase - GETing from {0} ...", finalUri.AbsoluteUri));

                using (var response = (Task.Run(() => { return this.HttpClient.GetAsync(finalUri); })).Result)
                {
                    // The status is checked before any body read, so a failure never reaches
                    // deserialization.
                    this.EnsureSucessStatusCode(response);
                    var result =  await response.Content.ReadAsAsync<T>(this.GetFormatters());
                    // The body is read a second time, as text, only for the log; GetAsync buffers
                    // the content by default, which allows the second read.
                    var responseText = await response.Content.ReadAsStringAsync();

                    EventLogLogger.LogWarning(string.Format("RestHelperBase - Response from {0} :\n{1}", finalUri.AbsoluteUri, responseText));
                    return result;
                }
            }
        }

        /// <summary>
        /// DELETE with no body; only the status is checked.
        /// </summary>
        public async Task Delete(string path)
        {
            using (var request = CreateRequest(HttpMethod.Delete, path))
            {
                using (var response = await this.HttpClient.SendAsync(request))
                {
                    this.EnsureSucessStatusCode(response);
                    return;
                }
            }
        }

        /// <summary>
        /// Absolute URIs are used unchanged. A relative path follows Uri combination rules: with a
        /// base path "/api/", "namespace/ifs" becomes "/api/namespace/ifs", but with "/api" (no
        /// trailing slash) the last segment is replaced, giving "/namespace/ifs". Post, Put and
        /// Send combine paths the same way.
        /// </summary>
        protected virtual HttpRequestMessage CreateRequest(HttpMethod method, string requestUri)
        {
            var uri = new Uri(requestUri, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri)
            {
                uri = new Uri(BaseEndpoint, uri);
            }

            return new HttpRequestMessage(method, uri);
        }

        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors. It is static so
        /// ServicePointManager can hold it without an instance.
        /// </summary>
        public static bool RemoteCertificateValidationCallback(System.Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// On success, returns true with both outputs null. On failure, errorResult is the body
        /// parsed as T and message is its ToString(). If parsing fails or yields null, message is
        /// the raw body text and errorResult stays null.
        /// </summary>
        protected virtual bool IsSucessStatusCode<T>(HttpResponseMessage response, out string message, out T errorResult) where T : class
        {
            message = null;
            errorResult = null;
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            try
            {
                var obj = response.Content.ReadAsAsync<T>(this.GetFormatters()).Result;
                errorResult = obj;
                message = obj.ToString();
            }
            catch (Exception)
            {
                var msg = response.Content.ReadAsStringAsync().Result;
                message = msg;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Used unless a subclass overrides it: any non-success status throws RESTFaultException
        /// with the raw body as its message.
        /// </summary>
        protected virtual void EnsureSucessStatusCode(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw new RESTFaultException(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Serializes with XmlSerializer instead of the formatter's default DataContractSerializer.
        /// </summary>
        protected static XmlMediaTypeFormatter CreateDefaultXmlFormatter()
        {
            return new XmlMediaTypeFormatter()
            {
                UseXmlSerializer = true,
            };
        }

        /// <summary>
        /// IgnoreAndPopulate omits properties with default values, such as null, when writing, and
        /// fills missing properties with their defaults when reading. StringEnumConverter writes
        /// enums by name instead of by number.
        /// </summary>
        protected static JsonMediaTypeFormatter CreateDefaultJsonFormatter()
        {
            return new JsonMediaTypeFormatter()
            {
                SerializerSettings = {
                        DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.IgnoreAndPopulate,
                        Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() }
                    }
            };
        }
    }
}
