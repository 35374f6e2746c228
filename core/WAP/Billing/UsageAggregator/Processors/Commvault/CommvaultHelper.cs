/*
 * Wraps a backup server's REST API for the usage aggregator. It logs in once with an XML
 * credential request, caches the returned token and user GUID, and offers one async method per
 * query: clients, backup sets, subclients, jobs, storage policies and schedules. Each query method
 * builds a fresh HttpClient through GetClient, and GetClient reads Token, so the first query logs
 * in by itself and no separate login call is needed. Every request sends, wraps transport
 * exceptions in a plain Exception with a context message, checks the status through
 * EnsureSuccessStatusCode, then deserializes the JSON body with Newtonsoft.Json.
 */
using SelbeLix.Common;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.Commvault
{
    /// <summary>
    /// Holds one connection's credentials and session. The session state in _token and _userGuid is
    /// shared by all request methods of the instance.
    /// </summary>
    public class CommvaultHelper
    {
        /// <summary>
        /// Base address of the API. Every request path is built as this string plus a route, so it
        /// should carry no trailing slash to avoid a doubled separator.
        /// </summary>
        private readonly string _url;
        private readonly string _userName;
        /// <summary>
        /// Holds the Base64 form of the password built in the constructor, not the plain text. It
        /// is sent in that form inside the login XML.
        /// </summary>
        private readonly string _password;
        /// <summary>
        /// Null until GetToken runs. Once set, it is reused for every later request made through
        /// this instance.
        /// </summary>
        private string _token=null;
        /// <summary>
        /// Set only by GetToken, alongside the token. GetVSAClientsAsync puts it in its query
        /// string.
        /// </summary>
        private string _userGuid = null;


        /// <summary>
        /// Logs in lazily. When no token is cached (null or empty), it calls GetToken and blocks on
        /// the task with .Result, so the first read performs a network round trip and can throw the
        /// login exceptions.
        /// </summary>
        public string Token
        {
            get
            {
                if (string.IsNullOrEmpty(_token))
                    _token = GetToken().Result;
                return _token;
            }
        }

        /// <summary>
        /// Leaves every field null, so the request methods need the three-argument constructor.
        /// With _url null, GetClient's new Uri(_url) throws before any request is sent.
        /// </summary>
        public CommvaultHelper()
        {
        }

        public CommvaultHelper(string url, string userName, string password)
        {
            _url = url;
            _userName = userName;

            // UTF-8 bytes are Base64-encoded, e.g. "abc" becomes the bytes 61 62 63, which encode
            // to "YWJj". A null password makes GetBytes throw here.
            var plainTextBytes = Encoding.UTF8.GetBytes(password);
            _password = Convert.ToBase64String(plainTextBytes, 0, plainTextBytes.Length);
        }

        /// <summary>
        /// Builds a client that asks for JSON and carries the session token in the "Authtoken"
        /// header. Reading Token here is what triggers the login on first use. The caller owns and
        /// disposes the returned client.
        /// </summary>
        public HttpClient GetClient()
        {
            var client = new HttpClient();

            client.BaseAddress = new Uri(_url);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // If the login fails, the exception surfaces here, inside the caller's using
            // statement, before any query is sent.
            client.DefaultRequestHeaders.Add("Authtoken", Token);
            return client;
        }

        /// <summary>
        /// Serializes the stored user name and encoded password into the credential request XML,
        /// posts it through LoginAsync, and caches both the token and the user GUID from the reply.
        /// The fresh token is returned as well.
        /// </summary>
        public async Task<string> GetToken()
        {
            var obj = new DM2ContentIndexing_CheckCredentialReq(_userName, _password);
            var xmlContent = ClassToXml(obj);
            var result = await LoginAsync(xmlContent);
            // Both fields are written together, so any code that reaches GetVSAClientsAsync
            // through GetClient finds _userGuid filled.
            _token = result.Token;
            _userGuid = result.UserGuid;
            return result.Token;
        }

        /// <summary>
        /// Uses its own HttpClient rather than GetClient. GetClient would read Token and recurse
        /// back into the login, and no token exists yet at this point anyway.
        /// </summary>
        public async Task<CommvaultLoginResponse> LoginAsync(string xmlContent)
        {
            HttpResponseMessage response = new HttpResponseMessage();
            CommvaultLoginResponse obj = new CommvaultLoginResponse();


            using (HttpClient client = new HttpClient())
            {
                var path = $"{_url}/Login";
                // The body goes out as XML, while the Accept header below asks for a JSON reply.
                // That is why the reply is parsed with JsonConvert instead of XmlSerializer.
                var content = new StringContent(xmlContent, Encoding.UTF8, "application/xml");
                var uri = new Uri(path);

                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                try
                {
                    response = await client.PostAsync(uri, content);
                }
                catch (Exception ex)
                {
                    // Network-level failures such as DNS errors or refused connections are
                    // rethrown as a plain Exception. Only the inner message is kept in the text.
                    throw new Exception("Error occurred while creating connection, please contact administrator. Error Details:" + ex.Message);
                }
                // HTTP error statuses do not raise in PostAsync, so this check is what turns a
                // rejected login into an exception.
                EnsureSuccessStatusCode(response, "Error occurred while creating connection, please contact administrator");

                // Reads the body by blocking on the task and maps it onto the login contract. JSON
                // properties with no matching member are ignored, and members absent from the JSON
                // keep their defaults.
                return (JsonConvert.DeserializeObject<CommvaultLoginResponse>(response.Content.ReadAsStringAsync().Result));

            }
        }

        /// <summary>
        /// Queries the virtual-machine pseudo-client route and maps the reply onto the browse
        /// contract.
        /// </summary>
        public async Task<CommvaultBrowseResponse> GetCommvaultClientsAsync()
        {
            // The using disposes the per-call client, including the token header GetClient added
            // to it.
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Client/VMPseudoClient";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching clients information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching clients information");

                return (JsonConvert.DeserializeObject<CommvaultBrowseResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }


        /// <summary>
        /// Lists the clients for the logged-in user, filtered by the cached user GUID.
        /// </summary>
        public async Task<VsaClients> GetVSAClientsAsync()
        {
            using (HttpClient client = GetClient())
            {
                // This line runs after GetClient in the using header has read Token. On a first
                // call, the login has therefore already filled _userGuid before it is interpolated
                // here.
                var path = $"{_url}/VSAclientlist?userGUID={_userGuid}";


                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching clients information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching clients information");

                return (JsonConvert.DeserializeObject<VsaClients>(response.Content.ReadAsStringAsync().Result));
            }
        }
        /// <summary>
        /// Calls the same route as GetCommvaultClientsAsync but deserializes into the list-client
        /// contract. The two methods differ only in which response shape they fill.
        /// </summary>
        public async Task<CommvaultListClientResponse> GetPseudoClientsAsync()
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Client/VMPseudoClient";
                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error occurred while fetching client's information: {ex.Message}");
                }
                EnsureSuccessStatusCode(response, $"Error occurred while fetching client's information");

                return (JsonConvert.DeserializeObject<CommvaultListClientResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Lists the backup sets of one client. The id is inserted into the query string exactly as
        /// passed.
        /// </summary>
        public async Task<CommvaultListBackupsetResponse> ListBackupsetAsync(string clientId)
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Backupset?clientId={clientId}";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching backupsets information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching backupsets information");

                return (JsonConvert.DeserializeObject<CommvaultListBackupsetResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Fetches a single subclient by id, which forms the last path segment.
        /// </summary>
        public async Task<CommvaultGetSubClientResponse> GetSubClientAsync(string subClientId)
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Subclient/{subClientId}";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching SubClient information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching SubClient information");

                return (JsonConvert.DeserializeObject<CommvaultGetSubClientResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Lists the subclients of one client, selected through the clientId query parameter.
        /// </summary>
        public async Task<CommvaultListSubClientResponse> ListSubClientAsync(string clientId)
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Subclient?clientId={clientId}";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching SubClients: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching SubClients" );

                return (JsonConvert.DeserializeObject<CommvaultListSubClientResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }


        /// <summary>
        /// Fetches one job by id. The reply maps onto the job summary contract.
        /// </summary>
        public async Task<CommvaultBackupJobSummaryResponse> GetBackupJobPropAsync(string jobId)
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Job/{jobId}";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching job information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching job information");

                return (JsonConvert.DeserializeObject<CommvaultBackupJobSummaryResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Returns every storage policy in one call; no paging parameters are sent.
        /// </summary>
        public async Task<CommvaultGetStoragePolicy> GetStoragePolicy()
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/StoragePolicy";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching Storage Policy information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching Storage Policy information");

                return (JsonConvert.DeserializeObject<CommvaultGetStoragePolicy>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Fetches the properties of one storage policy, addressed by id in the path.
        /// </summary>
        public async Task<CommvaultGetStoragePolicyProperties> GetStoragePolicyProperties(string storagePolicyId)
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/StoragePolicy/{storagePolicyId}";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching Storage Policy Properties: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching Storage Policy Properties");

                return (JsonConvert.DeserializeObject<CommvaultGetStoragePolicyProperties>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Lists all schedules. Individual ones can then be read through GetScheduleProperties.
        /// </summary>
        public async Task<CommvaultGetSchedulesResponse> GetSchedulesAsync()
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Schedules";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching Schedules: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching Schedules " );

                return (JsonConvert.DeserializeObject<CommvaultGetSchedulesResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Reads one schedule, addressed by its task id in the path.
        /// </summary>
        public async Task<CommvaultGetSchedulePropertiesResponse> GetScheduleProperties(string taskId)
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Schedules/{taskId}";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching Schedule properties: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching Schedule properties ");

                return (JsonConvert.DeserializeObject<CommvaultGetSchedulePropertiesResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Requests every backup job at once by asking for a page as large as a short allows.
        /// </summary>
        public async Task<CommvaultListBackupJobResponse> GetAllBackupJobsAsync()
        {
            using (HttpClient client = GetClient())
            {
                // short.MaxValue is 32767, sent as the text "32767" in a "Limit" header. The
                // header is set on this call's own client only, so other requests are unaffected.
                client.DefaultRequestHeaders.Add("Limit", short.MaxValue.ToString());
                var path = $"{_url}/Job?jobFilter=backup";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching backup jobs information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, $"Error occurred while fetching backup jobs information");
                return (JsonConvert.DeserializeObject<CommvaultListBackupJobResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Pages through backup jobs. Offset and limit travel as request headers rather than query
        /// parameters and are passed through as given strings; for example offset "100" with limit
        /// "50" asks for the page after the first hundred jobs.
        /// </summary>
        public async Task<CommvaultListBackupJobResponse> GetAllBackupJobsByLimitAndOffsetAsync(string offset, string limit)
        {
            using (HttpClient client = GetClient())
            {
                // Safe to add on each call because GetClient returns a new client every time, so
                // the header never piles up across pages.
                client.DefaultRequestHeaders.Add("offset", offset);
                client.DefaultRequestHeaders.Add("Limit", limit);
                var path = $"{_url}/Job?jobFilter=backup";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching backup jobs information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching backup jobs information");

                return (JsonConvert.DeserializeObject<CommvaultListBackupJobResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Same paging scheme as the backup variant, but with jobFilter=restore. Restore jobs are
        /// mapped onto the same list contract as backup jobs.
        /// </summary>
        public async Task<CommvaultListBackupJobResponse> GetAllRestoreJobsAsyncByLimitAndOffset(string offset, string limit)
        {
            using (HttpClient client = GetClient())
            {
                client.DefaultRequestHeaders.Add("offset", offset);
                client.DefaultRequestHeaders.Add("Limit", limit);
                var path = $"{_url}/Job?jobFilter=restore";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching restore jobs information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching restore jobs information");

                return (JsonConvert.DeserializeObject<CommvaultListBackupJobResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Narrows the backup job list to one subclient of one client. Both ids go into the query
        /// string as passed.
        /// </summary>
        public async Task<CommvaultListBackupJobResponse> GetBackupJobsForSubClientAsync(string clientId, string subclientId)
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Job?clientId={clientId}&subclientId={subclientId}&jobFilter=backup";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching backup jobs: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching backup jobs");

                return (JsonConvert.DeserializeObject<CommvaultListBackupJobResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Lists the backup jobs of one client across all its subclients.
        /// </summary>
        public async Task<CommvaultListBackupJobResponse> GetBackupJobsAsync(string clientId)
        {
            using (HttpClient client = GetClient())
            {
                var path = $"{_url}/Job?clientId={clientId}&jobFilter=backup";

                HttpResponseMessage response = new HttpResponseMessage();

                try
                {
                    response = await client.GetAsync(path);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error occurred while fetching backup job information: " + ex.Message);
                }
                EnsureSuccessStatusCode(response, "Error occurred while fetching backup job information");

                return (JsonConvert.DeserializeObject<CommvaultListBackupJobResponse>(response.Content.ReadAsStringAsync().Result));
            }
        }

        /// <summary>
        /// Throws on any status outside 200–299 and returns normally otherwise. The message joins
        /// the caller's context with the server's reason phrase, e.g. "Error occurred while
        /// fetching backup jobs. Error Details: Not Found".
        /// </summary>
        public void EnsureSuccessStatusCode(HttpResponseMessage response, string errorMessage)
        {

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"{errorMessage}. Error Details: {response.ReasonPhrase}");
            }
        }

        /// <summary>
        /// Turns a request object into an XML string for the login body. The output has no XML
        /// declaration, is indented with each attribute on its own line, and uses an empty-prefix
        /// namespace table.
        /// </summary>
        public string ClassToXml<T>(T obj)
        {
            try
            {
                // Removing namespace
                var settings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = true,
                    NewLineOnAttributes = true,
                    Indent = true,
                };
                // Passing an empty qualified name keeps the serializer from adding its default xsi
                // and xsd namespace attributes to the root element.
                var xmlns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
                // The serializer is built from the static type T, so the object is written with
                // the element names of that type.
                var serializer = new XmlSerializer(typeof(T));
                using (var stringWriter = new StringWriter())
                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(writer, obj, xmlns);
                    // The XML is read from the string writer while the XmlWriter is still inside
                    // its using block.
                    return stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any serialization error is thrown back to the caller. Through GetToken it
                // surfaces from the Token getter and from GetClient.
                throw ex;
            }
        }
    }
}
