/*
 * Wraps a backup server's REST API behind typed async calls: each method builds a URL from _url,
 * optionally turns a request object into XML through ClassToXml, sends it with an HttpClient from
 * GetClient, checks the status with EnsureSuccessStatusCode and reads the JSON reply with
 * Newtonsoft.Json. Authentication is lazy. GetClient reads Token, and the first read logs in
 * through GetToken and LoginAsync, caching the session token and user GUID in fields that later
 * calls on the same instance reuse. QCommand calls carry a command line in the URL path, with each
 * argument quoted by QuoteCommandArgument. Failures surface as SelbeLixOpError with a fixed
 * per-operation message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace SelbeLix.WAP.VConnect.Platforms.Commvault
{
    /// <summary>
    /// One instance holds one session. The token and user GUID cached on first use are shared by
    /// every call on the instance, and no shown member clears them once the token is non-empty.
    /// </summary>
    public class CommvaultClient
    {
        string _url;
        string _userName;
        /// <summary>
        /// Holds the Base64 form of the UTF-8 password set by the constructor, not the plain text;
        /// this encoded value is what the login request object receives.
        /// </summary>
        string _password;
        /// <summary>
        /// Session token from the last login; null or empty means the next read of Token logs in
        /// again.
        /// </summary>
        string _token;
        /// <summary>
        /// Written only by GetToken from the login reply and read by GetVSAClientsAsync.
        /// </summary>
        string _userGuid;

        public string Token {
            get {
                // A login runs whenever the cached token is null or empty, so a login reply
                // carrying an empty token makes every read log in again.
                if (string.IsNullOrEmpty(_token))
                {
                    //generate token
                    _token = System.Threading.Tasks.Task.Run(() => GetToken()).Result;
                }
                return _token;
            }
        }

        /// <summary>
        /// Leaves every field null; no shown member sets _url or the credentials afterwards, so
        /// only the three-argument constructor produces a client that can send requests.
        /// </summary>
        public CommvaultClient() {
            
        }

        public CommvaultClient(string url, string userName, string password)
        {
            _url = url;
            _userName = userName;
            // The password is encoded as Base64 of its UTF-8 bytes, for example "abc" becomes
            // "YWJj", and only the encoded form is kept.
            byte[] byt = System.Text.Encoding.UTF8.GetBytes(password);
            _password = Convert.ToBase64String(byt, 0, byt.Length);
        }

        /// <summary>
        /// Builds a fresh client for each call, with JSON as the accepted reply type and the
        /// session token in the Authtoken header; every caller disposes it in a using block.
        /// </summary>
        public HttpClient GetClient()
        {
            HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(_url);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Reading Token here is what triggers the first login, and it happens before any
            // caller formats its request URL, which is why _userGuid is already filled when
            // GetVSAClientsAsync builds its query.
            client.DefaultRequestHeaders.Add("Authtoken", Token);
            return client;
        }

        /// <summary>
        /// Serializes the credential check request built from the user name and encoded password to
        /// XML, posts it through LoginAsync, stores the returned token and user GUID, and returns
        /// the token so the Token getter can cache it.
        /// </summary>
        public async Task<string> GetToken()
        {
            DM2ContentIndexing_CheckCredentialReq dM2ContentIndexingDoPingRequest = new DM2ContentIndexing_CheckCredentialReq(_userName, _password);
            string xmlContent = ClassToXml(dM2ContentIndexingDoPingRequest);

            CommvaultLoginResponse loginResponse = await LoginAsync(xmlContent);
            _token = loginResponse.Token;
            _userGuid = loginResponse.UserGuid;
            return loginResponse.Token;
        }

        /// <summary>
        /// Posts the XML login body to {_url}/Login with a bare HttpClient rather than GetClient,
        /// because GetClient reads Token and would start another login from inside this one.
        /// Transport failures become SelbeLixOpError carrying the exception message; non-2xx
        /// replies go through EnsureSuccessStatusCode.
        /// </summary>
        public async Task<CommvaultLoginResponse> LoginAsync(string xmlContent)
        {
            var response = new HttpResponseMessage();
            var result = new CommvaultLoginResponse();

            using (var client = new HttpClient())
            {
                var requestUrl = string.Format("{0}/Login",_url);
                StringContent content = new StringContent(xmlContent, System.Text.Encoding.UTF8, "application/xml");
                var uri = new Uri(requestUrl);

                // The body is sent as XML but the reply is requested as JSON, which is the format
                // the deserialization below reads.
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                try
                {
                    response = await client.PostAsync(uri, content);
                }
                catch (Exception err)
                {
                    // Only the exception's message text is carried into the new error, together
                    // with the fixed prefix.
                    throw new SelbeLixOpError("Error occurred while creating connection, please contact administrator. Error Details: ", err.Message);
                }

                EnsureSuccessStatusCode(response, "Error occurred while creating connection, please contact administrator");

                // The JSON reply supplies Token and UserGuid, which GetToken copies into the
                // cached fields.
                result = JsonConvert.DeserializeObject<CommvaultLoginResponse>(response.Content.ReadAsStringAsync().Result);

            }

            return result;
        }

        /// <summary>
        /// Requests the same Client/VMPseudoClient resource as GetPseudoClientsAsync but maps the
        /// JSON onto CommvaultBrowseResponse instead of CommvaultListClientResponse; the two
        /// methods differ only in result type and error text.
        /// </summary>
        public async Task<CommvaultBrowseResponse> GetCommvaultClientsAsync()
        {
            using (HttpClient client = GetClient())
            {
                var requestUrl = string.Format("{0}/Client/VMPseudoClient", _url);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching clients information");
                return JsonConvert.DeserializeObject<CommvaultBrowseResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public async Task<VsaClients> GetVSAClientsAsync()
        {
            using (HttpClient client = GetClient())
            {
                // The userGUID value comes from the login. GetClient in the using statement above
                // has already read Token, so on a new instance the login has finished before this
                // string is formatted.
                var requestUrl = string.Format("{0}/VSAclientlist?userGUID={1}", _url, _userGuid);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching clients information");
                return JsonConvert.DeserializeObject<VsaClients>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public async Task<CommvaultListClientResponse> GetPseudoClientsAsync() {
            using (HttpClient client = GetClient()) {
                var requestUrl = string.Format("{0}/Client/VMPseudoClient", _url);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching client's information");
                return JsonConvert.DeserializeObject<CommvaultListClientResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Serializes the request object to XML and posts it to Backupset; the pattern of XML body
        /// in and JSON reply out is shared by the create, update, restore, schedule and browse-job
        /// calls below.
        /// </summary>
        public async Task<CommvaultCreateBackupsetResponse> CreateBackupsetAsync(AppCreateBackupset createBackupsetRequest)
        {
            using (HttpClient client = GetClient())
            {
                StringContent content = new StringContent(ClassToXml(createBackupsetRequest) , System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/Backupset", _url);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response,"Error occurred while creating backupset");
                return JsonConvert.DeserializeObject<CommvaultCreateBackupsetResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public async Task<CommvaultListBackupsetResponse> ListBackupsetAsync(string clientId)
        {
            using (HttpClient client = GetClient())
            {
                // The list is narrowed by the clientId query parameter, which is inserted as
                // given.
                var requestUrl = string.Format("{0}/Backupset?clientId={1}", _url, clientId);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching backupsets information");
                return JsonConvert.DeserializeObject<CommvaultListBackupsetResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Posts the XML subclient definition to Subclient; the reply type also serves
        /// UpdateVmContent.
        /// </summary>
        public async Task<CommvaultCreateSubClientResponse> CreateSubClientAsync(AppCreateSubClientRequest createSubClientRequest)
        {
            using (HttpClient client = GetClient())
            {
                StringContent content = new StringContent(ClassToXml(createSubClientRequest), System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/Subclient", _url);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while creating SubClient");
                return JsonConvert.DeserializeObject<CommvaultCreateSubClientResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Updates are a POST to Subclient/{id}, not a PUT. The overload taking
        /// AppUpdateSubClientRequest targets the same URL and differs only in body type and error
        /// text.
        /// </summary>
        public async Task<CommvaultUpdateSubClientResponse> UpdateSubClientAsync(CommvaultUpdateSubClientPropertiesXmlReq updateSubClientRequest, string subClientId)
        {
            using (HttpClient client = GetClient())
            {
                StringContent content = new StringContent(ClassToXml(updateSubClientRequest), System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/Subclient/{1}", _url, subClientId);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while updating VM content information");
                return JsonConvert.DeserializeObject<CommvaultUpdateSubClientResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Reads one subclient from the same Subclient/{id} path that the update and delete methods
        /// use.
        /// </summary>
        public async Task<CommvaultGetSubClientResponse> GetSubClientAsync(string subClientId)
        {
            using (HttpClient client = GetClient())
            {
                var requestUrl = string.Format("{0}/Subclient/{1}", _url, subClientId);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching SubClient information");
                return JsonConvert.DeserializeObject<CommvaultGetSubClientResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public async Task<CommvaultListSubClientResponse> ListSubClientAsync(string clientId)
        {
            using (HttpClient client = GetClient())
            {
                // Same filter pattern as ListBackupsetAsync, applied to subclients.
                var requestUrl = string.Format("{0}/Subclient?clientId={1}", _url, clientId);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching SubClients");
                return JsonConvert.DeserializeObject<CommvaultListSubClientResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Sends HTTP DELETE to Subclient/{id}; the reply body is still parsed as JSON into a typed
        /// response.
        /// </summary>
        public async Task<CommvaultDeleteSubClientResponse> DeleteSubClientAsync(string subclientId)
        {
            using (HttpClient client = GetClient())
            {
                var requestUrl = string.Format("{0}/Subclient/{1}", _url, subclientId);
                HttpResponseMessage response = await client.DeleteAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while deleting SubClient information");
                return JsonConvert.DeserializeObject<CommvaultDeleteSubClientResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        #region backup jobs
        /// <summary>
        /// Runs a server-side command through the QCommand endpoint. The command line travels in
        /// the URL path, with each argument quoted and percent-escaped by QuoteCommandArgument. The
        /// raw reply text is returned rather than a typed object.
        /// </summary>
        public async Task<string> DeleteJobAsync(string copyName, string jobId, string storagePolicyName)
        {
            using (HttpClient client = GetClient())
            {
                HttpContent content = null;
                // For copyName "Primary", jobId "42" and storagePolicyName "SP 1", the arguments
                // become %22Primary%22, %2242%22 and %22SP%201%22, while the fixed words and flags
                // are written as they stand.
                var requestUrl = $"{_url}/QCommand/qoperation agedata -delbyjobid -spc {QuoteCommandArgument(copyName)} -j {QuoteCommandArgument(jobId)} -sp {QuoteCommandArgument(storagePolicyName)} -ft Q_DATA";
                // A POST with null content sends no body; everything the command needs is in the
                // URL.
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while deleting Job content");

                return response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Fetches one job by id from Job/{id}, read as a job summary.
        /// </summary>
        public async Task<CommvaultBackupJobSummaryResponse> GetBackupJobPropAsync(string jobId)
        {
            using (HttpClient client = GetClient())
            {
                var requestUrl = string.Format("{0}/Job/{1}", _url, jobId);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching job information");
                return JsonConvert.DeserializeObject<CommvaultBackupJobSummaryResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Suspend maps to the job's pause action; like kill, it sends no body and returns the
        /// shared job response type.
        /// </summary>
        public async Task<CommvaultBackupJobResponse> SuspendBackupJobAsync(string jobId)
        {
            using (HttpClient client = GetClient())
            {
                HttpContent content = null;
                var requestUrl = string.Format("{0}/Job/{1}/Action/pause", _url, jobId);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while suspending backup job");
                return JsonConvert.DeserializeObject<CommvaultBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Same shape as SuspendBackupJobAsync, with the kill action in place of pause.
        /// </summary>
        public async Task<CommvaultBackupJobResponse> KillBackupJobAsync(string jobId)
        {
            using (HttpClient client = GetClient())
            {
                HttpContent content = null;
                var requestUrl = string.Format("{0}/Job/{1}/Action/kill", _url, jobId);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while killing backup job");
                return JsonConvert.DeserializeObject<CommvaultBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// No backupLevel is sent, so the server applies its default level for this action. The
        /// other Start methods post to the same action URL and differ only in the query string.
        /// </summary>
        public async Task<CommvaultBackupJobResponse> StartFullBackupJobAsync(string subClientId)
        {
            using (HttpClient client = GetClient())
            {
                HttpContent content = null;
                var requestUrl = string.Format("{0}/Subclient/{1}/action/backup", _url, subClientId);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while starting full backup job");
                return JsonConvert.DeserializeObject<CommvaultBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }
        /// <summary>
        /// backupLevel=Incremental selects an incremental job on the same action URL as the full
        /// backup.
        /// </summary>
        public async Task<CommvaultBackupJobResponse> StartIncrementalBackupJobAsync(string subClientId)
        {
            using (HttpClient client = GetClient())
            {

                HttpContent content = null;
                var requestUrl = string.Format("{0}/Subclient/{1}/action/backup?backupLevel=Incremental", _url, subClientId);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while starting incremental backup");
                return JsonConvert.DeserializeObject<CommvaultBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// A synthetic full with runIncrementalBackup=False, so no incremental run is requested
        /// alongside it.
        /// </summary>
        public async Task<CommvaultBackupJobResponse> StartSyntheticBackupJobAsync(string subClientId)
        {
            using (HttpClient client = GetClient())
            {

                HttpContent content = null;
                var requestUrl = string.Format("{0}/Subclient/{1}/action/backup?backupLevel=Synthetic_Full&runIncrementalBackup=False", _url, subClientId);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while starting synthetic full backup");
                return JsonConvert.DeserializeObject<CommvaultBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// A synthetic full plus an incremental run, with incLevel=AFTER_SYNTH placing the
        /// incremental after it. The BEFORE_SYNTH variant below differs only in that value, and
        /// both reuse the synthetic full error text.
        /// </summary>
        public async Task<CommvaultBackupJobResponse> StartIncrAfterSyntheticFullBackupJobAsync(string subClientId)
        {
            using (HttpClient client = GetClient())
            {

                HttpContent content = null;
                var requestUrl = string.Format("{0}/Subclient/{1}/action/backup?backupLevel=Synthetic_Full&runIncrementalBackup=True&incLevel=AFTER_SYNTH", _url, subClientId);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while starting synthetic full backup");
                return JsonConvert.DeserializeObject<CommvaultBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }       

        /// <summary>
        /// Identical to the AFTER_SYNTH method except that incLevel=BEFORE_SYNTH places the
        /// incremental run before the synthetic full.
        /// </summary>
        public async Task<CommvaultBackupJobResponse> StartIncrBeforeSyntheticFullBackupJobAsync(string subClientId)
        {
            using (HttpClient client = GetClient())
            {

                HttpContent content = null;
                var requestUrl = string.Format("{0}/Subclient/{1}/action/backup?backupLevel=Synthetic_Full&runIncrementalBackup=True&incLevel=BEFORE_SYNTH", _url, subClientId);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while starting synthetic full backup");
                return JsonConvert.DeserializeObject<CommvaultBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }
        #endregion


        /// <summary>
        /// Second overload of UpdateSubClientAsync: same Subclient/{id} POST, but with an
        /// AppUpdateSubClientRequest body and schedule-related error text.
        /// </summary>
        public async Task<CommvaultUpdateSubClientResponse> UpdateSubClientAsync(AppUpdateSubClientRequest createSubClientRequest, string subClientId)
        {
            using (HttpClient client = GetClient())
            {
                StringContent content = new StringContent(ClassToXml(createSubClientRequest), System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/Subclient/{1}", _url, subClientId);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while updating the backup schedule");
                return JsonConvert.DeserializeObject<CommvaultUpdateSubClientResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Replaces the subclient's content with a PUT to Subclient/{id}/content, the only PUT
        /// here. The reply is read as CommvaultCreateSubClientResponse.
        /// </summary>
        public async Task<CommvaultCreateSubClientResponse> UpdateVmContent(CommvaultPutVMContent content, string subClientId)
        {
            using (HttpClient client = GetClient())
            {
                StringContent stringContent = new StringContent(ClassToXml(content), System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/Subclient/{1}/content", _url, subClientId);
                HttpResponseMessage response = await client.PutAsync(requestUrl, stringContent);
                EnsureSuccessStatusCode(response, "Error occurred while updating vmContent");
                return JsonConvert.DeserializeObject<CommvaultCreateSubClientResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }
        /// <summary>
        /// Restore and CreateScheduleAsync both post to CreateTask. The serialized request type
        /// decides which task is created, and the response type decides how the reply is read.
        /// </summary>
        public async Task<CommvaultRestoreResponse> RestoreVmAsync(CommvaultRestoreXmlReq commvaultRestoreXmlReq)
        {
            using (HttpClient client = GetClient())
            {
                StringContent content = new StringContent(ClassToXml(commvaultRestoreXmlReq), System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/CreateTask", _url);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while restoring the backups");
                return JsonConvert.DeserializeObject<CommvaultRestoreResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// The browse path is passed as a query parameter next to the subclient id in the URL path.
        /// </summary>
        public async Task<CommvaultBrowseResponses> BrowseSubclientAsync(string subclientId, string path)
        {
            using (HttpClient client = GetClient())
            {
                var requestUrl = string.Format("{0}/Subclient/{1}/Browse?path={2}", _url, subclientId,path);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while browsing SubClient");
                return JsonConvert.DeserializeObject<CommvaultBrowseResponses>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Posts a schedule task definition to the same CreateTask endpoint that RestoreVmAsync
        /// uses.
        /// </summary>
        public async Task<CommvaultCreateTaskResponse> CreateScheduleAsync(CommvaultCreateTaskXmlReq commvaultCreateTaskXmlReq)
        {
            using (HttpClient client = GetClient())
            {
                StringContent content = new StringContent(ClassToXml(commvaultCreateTaskXmlReq), System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/CreateTask", _url);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while creating the backup schedule");
                return JsonConvert.DeserializeObject<CommvaultCreateTaskResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Lists storage policies; GetStoragePolicyProperties then reads one of them by id.
        /// </summary>
        public async Task<CommvaultGetStoragePolicy> GetStoragePolicy()
        {
            using (HttpClient client = GetClient())
            {
                var requestUrl = string.Format("{0}/StoragePolicy", _url);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching Storage Policy information");
                return JsonConvert.DeserializeObject<CommvaultGetStoragePolicy>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public async Task<CommvaultGetStoragePolicyProperties> GetStoragePolicyProperties(string storagePolicyId)
        {
            using (HttpClient client = GetClient())
            {
                // The policy id goes into the path, with no body.
                var requestUrl = string.Format("{0}/StoragePolicy/{1}", _url, storagePolicyId);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching Storage Policy Properties");
                return JsonConvert.DeserializeObject<CommvaultGetStoragePolicyProperties>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Throws SelbeLixOpError for any status outside 200–299, joining the caller's text with
        /// the reason phrase. A 401 on ListSubClientAsync gives, for example, "Error occurred while
        /// fetching SubClients. Error Details: Unauthorized". Successful responses pass through
        /// unchanged.
        /// </summary>
        public void EnsureSuccessStatusCode(HttpResponseMessage response, string errorMessage)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw new SelbeLixOpError(string.Format("{0}. Error Details: {1}", errorMessage, response.ReasonPhrase));
            }
        }

        /// <summary>
        /// Lists schedules; each entry's task id can be fed to GetScheduleProperties.
        /// </summary>
        public async Task<CommvaultGetSchedulesResponse> GetSchedulesAsync()
        {
            using (HttpClient client = GetClient())
            {
                var requestUrl = string.Format("{0}/Schedules", _url);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching Schedules ");
                return JsonConvert.DeserializeObject<CommvaultGetSchedulesResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public async Task<CommvaultGetSchedulePropertiesResponse> GetScheduleProperties(string taskId)
        {
            using (HttpClient client = GetClient())
            {
                // The task id goes into the path as given.
                var requestUrl = string.Format("{0}/Schedules/{1}", _url, taskId);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching Schedule properties ");
                return JsonConvert.DeserializeObject<CommvaultGetSchedulePropertiesResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Deletes a schedule by name through a QCommand. The subtask name is quoted into the URL,
        /// and an empty CommvaultDeleteScheduleXmlReq is serialized as the XML body.
        /// </summary>
        public async Task<CommvaultDeleteScheduleResponse> DeleteScheduleAsync(string scheduleName)
        {
            using (HttpClient client = GetClient())
            {
                StringContent content = new StringContent(ClassToXml(new CommvaultDeleteScheduleXmlReq()), System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/QCommand/qoperation execute -af -optype delete -subtaskName {1}", _url, QuoteCommandArgument(scheduleName));
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while deleting the backup schedule");
                return JsonConvert.DeserializeObject<CommvaultDeleteScheduleResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }
        /// <summary>
        /// Runs a server-side script with the policy name as its input. A reply that cannot be
        /// parsed as CommvaultDeleteScheduleResponse is wrapped in one with ErrorCode 0 and the raw
        /// text as ErrorMessage, so a non-JSON reply does not throw here.
        /// </summary>
        public async Task<CommvaultDeleteScheduleResponse> DeleteSchedulePolicyAsync(string schedulePolicyName)
        {
            using (HttpClient client = GetClient())
            {
                StringContent content = new StringContent(ClassToXml(new CommvaultDeleteScheduleXmlReq()), System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/QCommand/qoperation execscript -sn DeleteScheduleTemplate.sql -si {1}", _url, QuoteCommandArgument(schedulePolicyName));
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while deleting the backup schedule policy");
                string res = response.Content.ReadAsStringAsync().Result;
                CommvaultDeleteScheduleResponse deleteResp;
                try
                {
                    deleteResp = JsonConvert.DeserializeObject<CommvaultDeleteScheduleResponse>(res);
                }
                catch (Exception)
                {
                    // ErrorCode 0 is set here no matter what the text says, so callers see the
                    // script's output in ErrorMessage.
                    deleteResp = new CommvaultDeleteScheduleResponse { ErrorCode = 0, ErrorMessage = res };
                }
                return deleteResp;
            }
        }

        public async Task<CommvaultListBackupJobResponse> GetAllBackupJobsAsync()
        {
            using (HttpClient client = GetClient())
            {
                // Adds a Limit header of 32767 (Int16.MaxValue) to request up to that many jobs in
                // one reply. The header goes only on this method's own client, since every call
                // builds a new one.
                client.DefaultRequestHeaders.Add("Limit", Int16.MaxValue.ToString());
                var requestUrl = string.Format("{0}/Job?jobFilter=backup", _url);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching backup jobs information");
                return JsonConvert.DeserializeObject<CommvaultListBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public async Task<CommvaultListBackupJobResponse> GetBackupJobsForSubClientAsync(string clientId,string subclientId)
        {
            using (HttpClient client = GetClient())
            {
                // Both ids go into the query string along with the backup filter, narrowing the
                // job list to one subclient of one client.
                var requestUrl = string.Format("{0}/Job?clientId={1}&subclientId={2}&jobFilter=backup", _url, clientId, subclientId);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching backup jobs");
                return JsonConvert.DeserializeObject<CommvaultListBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Backup jobs of one subclient between two dates (dd-M-yyyy), for the given owner user state.
        /// </summary>
        public async Task<CommvaultListBackupJobResponse> GetBackupJobsXMLAsync(string startDate, string endDate, string userState, string subClientId)
        {
            using (HttpClient client = GetClient())
            {
                // Unlike the other job queries, the dates and user state are percent-escaped, and
                // a null userState is sent as an empty value. subClientId is inserted as given.
                var requestUrl = string.Format("{0}/Job?subclientId={1}&jobFilter=backup&fromTime={2}&toTime={3}&userState={4}", _url, subClientId, Uri.EscapeDataString(startDate), Uri.EscapeDataString(endDate), Uri.EscapeDataString(userState ?? string.Empty));
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching backup jobs");
                return JsonConvert.DeserializeObject<CommvaultListBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        //Job List API with type as backup
        public async Task<CommvaultListBackupJobResponse> GetBackupJobsAsync(string clientId)
        {
            using (HttpClient client = GetClient())
            {
                // Filters only by clientId and the backup type, with no subclient filter, in
                // contrast to GetBackupJobsForSubClientAsync.
                var requestUrl = string.Format("{0}/Job?clientId={1}&jobFilter=backup", _url, clientId);
                HttpResponseMessage response = await client.GetAsync(requestUrl);
                EnsureSuccessStatusCode(response, "Error occurred while fetching backup job information");
                return JsonConvert.DeserializeObject<CommvaultListBackupJobResponse>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Posts the serialized browse request to DoBrowse. The reply is read into the same type as
        /// BrowseSubclientAsync.
        /// </summary>
        public async Task<CommvaultBrowseResponses> BrowseJob(CommvaultBrowseJob commvaultDoBrowse)
        {
            using (HttpClient client = GetClient())
            {
                StringContent content = new StringContent(ClassToXml(commvaultDoBrowse), System.Text.Encoding.UTF8, "application/xml");
                var requestUrl = string.Format("{0}/DoBrowse", _url);
                HttpResponseMessage response = await client.PostAsync(requestUrl, content);
                EnsureSuccessStatusCode(response, "Error occurred while browsing backup jobs");
                return JsonConvert.DeserializeObject<CommvaultBrowseResponses>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Prepares one command-line argument for a QCommand URL. null becomes an empty string, the
        /// value is wrapped in double quotes, and the result is percent-escaped. For example, Daily
        /// Copy becomes %22Daily%20Copy%22, and null becomes %22%22.
        /// </summary>
        private static string QuoteCommandArgument(string value)
        {
            string text = value ?? string.Empty;
            // A quote inside the value would end the quoted argument early, and a trailing
            // backslash would escape the closing quote under common command-line quoting rules, so
            // both are refused with ArgumentException before any request is sent.
            if (text.IndexOf('"') >= 0 || text.EndsWith("\\"))
            {
                throw new ArgumentException("Command argument contains characters that cannot be passed to the command line.");
            }
            return Uri.EscapeDataString("\"" + text + "\"");
        }

        /// <summary>
        /// Serializes any request object to an XML string for the request bodies. The output has no
        /// XML declaration and is indented with each attribute on its own line.
        /// </summary>
        public string ClassToXml<T>(T obj)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = true,
                    NewLineOnAttributes = true,
                    Indent = true
                };

                // A namespace set holding only the empty name stops XmlSerializer from adding its
                // default xsi and xsd declarations to the root element.
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });

                using (StringWriter stringWriter = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                    {
                        // The serializer is built from typeof(T), the static type argument at the
                        // call site, so the object is written as that type.
                        XmlSerializer serialiser = new XmlSerializer(typeof(T));
                        serialiser.Serialize(writer, obj, namespaces);
                        return stringWriter.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }



}
