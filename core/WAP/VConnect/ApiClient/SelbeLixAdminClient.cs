/*
 * Exposes admin HTTP endpoints as async methods that all follow one pattern: build a query string,
 * turn a base path plus that string into a Uri with CreateRequestUri, send it through httpClient,
 * check the response with EnsureSucessStatusCode and, where a result is returned, read the body
 * with ReadAsAsync. Reads use GET with their parameters in the query string. Creates, filtered
 * searches and most deletes send a JSON body with POST, the update uses PUT, and one delete uses
 * DELETE. No method here writes a field, so the calls don't depend on each other's order.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using Microsoft.WindowsAzure.Management.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace SelbeLix.WAP.VConnect.ApiClient
{
    public partial class SelbeLixAdminClient : AbstractSelbeLixClient
    {
        protected string _userName;
        protected string _password;
        protected string _adminUserName;

        internal readonly AdminApiUrlConstants apiUrlConstants;

        /// <summary>
        /// Sends the resource id twice, once in the query string and once as the JSON body, and
        /// returns the long that the server writes back. For example, id 42 gives a query of
        /// discoveredResourceId=42 and a body of 42.
        /// </summary>
        public async Task<long> CreateAssessmentJob(long discoveredResourceId)
        {
            var data = string.Format("discoveredResourceId={0}", discoveredResourceId);
            var uri = this.CreateRequestUri(string.Format("{0}/CreateAssessmentJob", ApiUrlConstants.UrlAssessmentBase), data);

            var response = await httpClient.PostAsJsonAsync(uri.ToString(), discoveredResourceId);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<long>();
        }

        /// <summary>
        /// Paging and sorting come from gridOptions as a ready-made query string, while the filter
        /// travels as the JSON body. A null gridOptions throws a NullReferenceException on the
        /// AsQueryString read, before any request is sent.
        /// </summary>
        public async Task<QueryResult<CallLogOut>> GetCallLogs(CallLogFilter callLogFilter, Query gridOptions)
        {
            // The single {0} only turns AsQueryString into text, so a null AsQueryString becomes
            // an empty string rather than an error.
            var data = string.Format("{0}", gridOptions.AsQueryString);
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlCallLogs + "/GetCallLogs", data);
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), callLogFilter);

            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<QueryResult<CallLogOut>>();
        }

        /// <summary>
        /// Builds the query by appending name=value pairs to one growing string, so the parameter
        /// order is fixed: lastId, fromDateTime, toDateTime, logLevel, resourceType, resourceId,
        /// top. Only lastId is always present, and a null value formats as nothing. For example,
        /// lastId null with top 50 gives lastId=&amp;top=50.
        /// </summary>
        public async Task<List<OperationLogInfo>> GetOperationLogs(long? lastId = null, DateTime? fromDateTime = null,
                                                                    DateTime? toDateTime = null, string logLevel = null,
                                                                    string resourceType = null, string resourceId = null,
                                                                    int? top = null)
        {
            var parameterString = string.Format("lastId={0}", lastId);

            if (fromDateTime != null)
            {
                // The date is written in the invariant culture, like the other calls, and is
                // URL-escaped here, so it reads the same whatever the client culture.
                parameterString = string.Format("{0}&fromDateTime={1}", parameterString, Uri.EscapeDataString(fromDateTime.Value.ToString(CultureInfo.InvariantCulture)));
            }

            if (toDateTime != null)
            {
                parameterString = string.Format("{0}&toDateTime={1}", parameterString, Uri.EscapeDataString(toDateTime.Value.ToString(CultureInfo.InvariantCulture)));
            }

            // An empty string is skipped just like null, so an empty logLevel, resourceType or
            // resourceId is never sent.
            if (!string.IsNullOrEmpty(logLevel))
            {
                parameterString = string.Format("{0}&logLevel={1}", parameterString, logLevel);
            }

            if (!string.IsNullOrEmpty(resourceType))
            {
                parameterString = string.Format("{0}&resourceType={1}", parameterString, resourceType);
            }

            if (!string.IsNullOrEmpty(resourceId))
            {
                parameterString = string.Format("{0}&resourceId={1}", parameterString, resourceId);
            }

            // Any value of top is sent, including 0 or a negative number, because no range check
            // is made here.
            if (top != null)
            {
                parameterString = string.Format("{0}&top={1}", parameterString, top);
            }
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlCallLogs + "/GetOperationLogs", parameterString);

            // With ResponseContentRead, GetAsync completes only after the whole body is buffered,
            // so the ReadAsAsync below parses from memory.
            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<OperationLogInfo>>();
        }


        /// <summary>
        /// The id and page size go straight into the query. A null lessThanOrEqualId becomes an
        /// empty value, so the default call sends lessThanOrEqualId=&amp;take=100.
        /// </summary>
        public async Task<List<DiscoveredResourceOut>> GetAllDiscoveredResources(long? lessThanOrEqualId = null, int take = 100)
        {
            var data = string.Format("lessThanOrEqualId={0}&take={1}", lessThanOrEqualId, take);
            // GetFilteredDiscoveredResources uses this same /All path. The two differ only in HTTP
            // method (GET here, POST there) and in payload.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/All", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DiscoveredResourceOut>>();
        }

        public async Task<int> DiscoveredResourcesCount()
        {
            // An empty data string is passed, so this method adds no parameters of its own to the
            // Uri.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/Count", "");

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<int>();
        }

        public async Task<DiscoveryResourceTypesSummary> GetDiscoveredResourceTypeSummary()
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/Summary", "");

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DiscoveryResourceTypesSummary>();
        }

        /// <summary>
        /// This is the same request as GetDiscoveredResourceTypeSummary, narrowed to one job: it
        /// reads /JobSummary with jobId in the query instead of /Summary with none.
        /// </summary>
        public async Task<DiscoveryResourceTypesSummary> GetDiscoveredResourceTypeSummaryForJob(long jobId)
        {
            var data = $"jobId={jobId}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/JobSummary", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DiscoveryResourceTypesSummary>();
        }

        /// <summary>
        /// The result maps string keys to one summary each. The keys come from the server and are
        /// not shaped or checked here.
        /// </summary>
        public async Task<Dictionary<string, DiscoveryResourceTypesSummary>> GetDiscoveredConnectionSummary()
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/ConnectionSummary", "");

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<Dictionary<string, DiscoveryResourceTypesSummary>>();
        }

        /// <summary>
        /// greaterThanOrEqualId and take default to 0 and 100. For example, a first call with only
        /// job 7 sends jobId=7&amp;greaterThanOrEqualId=0&amp;take=100.
        /// </summary>
        public async Task<List<DiscoveredResourceOut>> GetDiscoveredResources(long jobId, long greaterThanOrEqualId = 0, int take = 100)
        {
            var data = $"jobId={jobId}&greaterThanOrEqualId={greaterThanOrEqualId}&take={take}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/JobResources", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DiscoveredResourceOut>>();
        }

        public async Task<List<DiscoveredResourceOut>> GetPlatformDiscoveredResources(int platformConnectionId, long jobId, long greaterThanOrEqualId = 0, int take = 100)
        {
            // This is the same as GetDiscoveredResources but narrowed by platformConnectionId,
            // which goes first in the query. An int here is formatted like the longs, as plain
            // digits.
            var data = $"platformConnectionId={platformConnectionId}&jobId={jobId}&greaterThanOrEqualId={greaterThanOrEqualId}&take={take}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/PlatformConnectionResources", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DiscoveredResourceOut>>();
        }

        /// <summary>
        /// Posts the filter as JSON to /Latest, the path that GetDiscoveredResourcesLatest reads
        /// with GET. The answer here is a DataTablesQueryResult rather than a plain list.
        /// </summary>
        public async Task<DataTablesQueryResult<DiscoveredResourceOut>> GetFilteredDiscoveredResourcesLatest(DiscoveredResourceQuery discoveredResourceFilter)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/Latest", "");

            // AbsoluteUri yields the escaped form of the Uri, while most other calls here pass
            // ToString(), which yields the unescaped form.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, discoveredResourceFilter);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DataTablesQueryResult<DiscoveredResourceOut>>();
        }

        /// <summary>
        /// Posts the filter to /All, the path that GetAllDiscoveredResources reads with GET, and
        /// gets back a DataTablesQueryResult page.
        /// </summary>
        public async Task<DataTablesQueryResult<DiscoveredResourceOut>> GetFilteredDiscoveredResources(DiscoveredResourceQuery discoveredResourceFilter)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/All", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, discoveredResourceFilter);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<DataTablesQueryResult<DiscoveredResourceOut>>();
        }

        public async Task<List<DiscoveredResourceOut>> GetDiscoveredResourcesLatest(long? lessThanOrEqualId = null, int take = 100)
        {

            // A null lessThanOrEqualId interpolates as an empty value, exactly as in
            // GetAllDiscoveredResources, giving lessThanOrEqualId=&take=100 by default.
            var data = $"lessThanOrEqualId={lessThanOrEqualId}&take={take}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/Latest", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DiscoveredResourceOut>>();
        }

        /// <summary>
        /// Looks up one resource by the pair of job id and resource id, with both sent in the query
        /// in that order.
        /// </summary>
        public async Task<DiscoveredResourceOut> GetDiscoveredResource(long jobId, long discoveredResourceId)
        {
            var data = $"jobId={jobId}&discoveredResourceId={discoveredResourceId}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/Get", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DiscoveredResourceOut>();
        }

        /// <summary>
        /// ReadAsAsync&lt;string&gt; runs the body through the media-type formatters, so the server
        /// has to send a serialized string (for JSON, a quoted literal). The method then returns
        /// the decoded text, not the raw body.
        /// </summary>
        public async Task<string> GetDiscoveredResourceData(long jobId, long discoveredResourceId)
        {
            var data = $"jobId={jobId}&discoveredResourceId={discoveredResourceId}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/ResourceData", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// Uses HTTP DELETE with the id in the query and no body. Nothing is read back, so the
        /// outcome is known only from the status check.
        /// </summary>
        public async Task DeleteDiscoveredResource(long discoveredResourceId)
        {
            var data = $"discoveredResourceId={discoveredResourceId}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveredResourceBase + "/Delete", data);

            var response = await httpClient.DeleteAsync(uri.ToString());

            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Returns the long that the server sends back. The other migration-job methods below read
        /// no response body at all.
        /// </summary>
        public async Task<long> CreateWapWebsiteToAzureMigrationJob(WapToAzureWebsiteMigrationInput input)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/CreateWapWebsiteToAzureMigrationJob", "");

            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<long>();
        }

        public async Task CreateIISWebsiteToAzureBulkMigrationJob(IISToAzureWebsiteBulkMigrationInput input)
        {
            // The bulk input is posted as a single JSON object in one request, and only the status
            // is checked afterwards.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/CreateIISWebsiteToAzureBulkMigrationJob", "");

            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// The template comes back as a serialized string, decoded by the formatters the same way
        /// as in GetDiscoveredResourceData.
        /// </summary>
        public async Task<string> GetVmMigrationArmTemplate()
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/GetVmMigrationArmTemplate", "");
            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        public async Task CreateHyperVVmToAzureMigrationJob(SpfToAzureMigrationJobInput input)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/CreateHyperVVmToAzureMigrationJob", "");
             var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task CreateHyperVVmToAwsMigrationJob(SpfToAwsMigrationJobInput input)
        {
            // This endpoint path has no Create prefix, unlike the Azure migration paths, so the
            // method name and the path differ. The same holds for VCenterVmToAwsMigration below.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/HyperVVmToAwsMigration", "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task CreateVCenterVmToAwsMigrationJob(VCenterToAwsMigrationJobInput input)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/VCenterVmToAwsMigration", "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task CreateVCenterVmToAzureMigrationJob(VCenterToAzureMigrationJobInput input)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/CreateVCenterVmToAzureMigrationJob", "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task CreateDatabaseToAzureMigrationJob(DatabaseToAzureMigrationJobInput input)
        {
            // Like the other migration posts, only the status is checked. Any body the server
            // returns is left unread.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/CreateDatabaseToAzureMigrationJob", "");

            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task<string> GetVConnectClientIPAddress()
        {
            // The address arrives as a serialized string and is returned as decoded text. No
            // parsing or validation happens here.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/GetVConnectClientIP", "");

            var response = await httpClient.GetAsync(uri.ToString(), HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<string>();
        }

        /// <summary>
        /// The optional source platform type is the only input. When it is null or empty, the path
        /// is requested with no filter at all.
        /// </summary>
        public async Task<List<PlatformConnectionImplBase>> GetMigrationTargetPlatformConnections(string sourcePlatformType = null)
        {
            // The filter is escaped with Uri.EscapeDataString and joined to the path with its own
            // '?', while the data argument stays empty. For example, "a b" becomes
            // ?sourcePlatformType=a%20b.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlMigrationBase + "/GetMigrationTargetPlatformConnections"
                + (!string.IsNullOrEmpty(sourcePlatformType) ? $"?sourcePlatformType={Uri.EscapeDataString(sourcePlatformType)}" : string.Empty), "");

            var response = await httpClient.GetAsync(uri.ToString(), HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<PlatformConnectionImplBase>>();
        }

        #region Discovery
        /// <summary>
        /// Posts the job input and returns the created job as the server describes it, read as
        /// DiscoveryJobOut.
        /// </summary>
        public async Task<DiscoveryJobOut> CreateDiscoveryJob(DiscoveryJobInput input)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveryBase + "/CreateDiscoveryJob", "");

            var response = await httpClient.PostAsJsonAsync(uri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<DiscoveryJobOut>();
        }

        /// <summary>
        /// A DataTables-style query travels in the POST body and one page comes back.
        /// GetDiscoveryJobsLatest below lists jobs with GET query parameters instead.
        /// </summary>
        public async Task<DataTablesQueryResult<DiscoveryJobOut>> GetDiscoveredJobsLatest(DataTablesQuery discoveredJob)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveryBase + "/GetDiscoveredJobsLatest", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, discoveredJob);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DataTablesQueryResult<DiscoveryJobOut>>();
        }

        public async Task<List<DiscoveryJobOut>> GetDiscoveryJobsLatest(int take = 10, int? lessThanOrEqualId = null)
        {

            // The order here is take then lessThanOrEqualId, the reverse of the
            // discovered-resource calls, and the id is an int?, not a long?. The default call
            // sends take=10&lessThanOrEqualId=.
            var data = $"take={take}&lessThanOrEqualId={lessThanOrEqualId}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveryBase + "/GetDiscoveryJobsLatest", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DiscoveryJobOut>>();
        }

        public async Task<DiscoveryJobOut> GetDiscoveryJob(long jobId)
        {
            var data = $"jobId={jobId}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveryBase + "/GetDiscoveryJob", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DiscoveryJobOut>();
        }

        public async Task<List<DiscoveryJobOut>> GetPlatformDiscoveryJobsLatest(int platformConnectionId, int take = 10, int? lessThanOrEqualId = null)
        {

            // platformConnectionId goes first, followed by the same take and lessThanOrEqualId
            // pair as in GetDiscoveryJobsLatest.
            var data = $"platformConnectionId={platformConnectionId}&take={take}&lessThanOrEqualId={lessThanOrEqualId}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveryBase + "/GetPlatformDiscoveryJobsLatest", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DiscoveryJobOut>>();
        }

        public async Task<DiscoveryJobOut> GetPlatformDiscoveryJobLatest(int platformConnectionId)
        {

            // Only the platform connection id is sent, and a single DiscoveryJobOut is read back
            // rather than a list.
            var data = $"platformConnectionId={platformConnectionId}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveryBase + "/GetPlatformDiscoveryJobLatest", data);

            HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<DiscoveryJobOut>();
        }

        public async Task<int> CountDiscoveryJobs()
        {
            // No parameters are sent, and the count is read as an int straight from the body.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveryBase + "/CountDiscoveryJobs", "");
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<int>();
        }

        public async Task<int> CountPlatformDiscoveryJobs(int platformConnectionId)
        {
            // Counts the jobs for one platform connection, with the id as the only query
            // parameter.
            var data = $"platformConnectionId={platformConnectionId}";
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveryBase + "/CountPlatformDiscoveryJobs", data);
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<int>();
        }

        /// <summary>
        /// Unlike DeleteDiscoveredResource, this delete is a POST that carries the job id as the
        /// JSON body, with an empty query.
        /// </summary>
        public async Task DeleteDiscoveryJob(long jobId)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDiscoveryBase + "/DeleteDiscoveryJob", "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), jobId);
            EnsureSucessStatusCode(response);
        }
        #endregion

        #region DataDomain
        public async Task<List<DataDomainConnectionOut>> GetDataDomainConnections()
        {
            // The list comes from a plain GET with no parameters and is read whole as a
            // List<DataDomainConnectionOut>.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDataDomainConnections + "/Get", "");
            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<DataDomainConnectionOut>>();
        }

        public async Task AddDataDomainConnectionAsync(DataDomainConnectionIn connection)
        {
            // Add and Update send the same DataDomainConnectionIn type to different paths, Add
            // with POST and Update with PUT. Neither reads the response body.
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDataDomainConnections + "/Add", "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), connection);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateDataDomainConnectionAsync(DataDomainConnectionIn connection)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDataDomainConnections + "/Update", "");
            var response = await httpClient.PutAsJsonAsync(uri.ToString(), connection);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Deletion is a POST with the int id as the JSON body, the same style as
        /// DeleteDiscoveryJob.
        /// </summary>
        public async Task DeleteDataDomainConnectionAsync(int connectionId)
        {
            var uri = this.CreateRequestUri(ApiUrlConstants.UrlDataDomainConnections + "/Delete", "");
            var response = await httpClient.PostAsJsonAsync(uri.ToString(), connectionId);
            EnsureSucessStatusCode(response);
        }
        #endregion
    }
}
