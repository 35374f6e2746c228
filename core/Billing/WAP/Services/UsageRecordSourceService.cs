/*
 * Fetches usage and event records in batches from an HTTP endpoint and deserializes each response
 * body into the requested contract type. One HttpClient, created with its base address and
 * credentials in the constructor, is shared by every request until Dispose releases it. Each fetch
 * builds a relative query string from the batch size plus a cursor. The cursor is left out in test
 * mode. The first two fetch methods send lastId + 1 as startId, while the VConnect method sends
 * lastId itself as lastID.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SelbeLix.Billing.WAP.Services
{
    public class UsageRecordSourceService : IUsageRecordSource, IDisposable
    {

        /// <summary>
        /// Shared by all fetch methods, and set to null by Dispose, so a second Dispose call finds
        /// it null and does nothing.
        /// </summary>
        private HttpClient httpClient;

        public UsageRecordSourceService(Uri baseAddress, string usageUsername, string usagePassword)
        {
            this.httpClient = new HttpClient() { BaseAddress = baseAddress };
            this.httpClient.ConfigureBasicAuthentication(usageUsername, usagePassword);
        }

        public async Task<UsageRecordList> GetRecordsAsync(long lastId, int batchSize, bool isTest = false)
        {
            // The endpoint expects the first id to return, so for lastId 41 and batchSize 100 the
            // request becomes "?batchSize=100&startId=42".
            long startId = lastId + 1;
            string requestUri = SelbeLix.WAP.Common.SelbeLixExtensions.FormatInvariantCulture("?batchSize={0}", batchSize);
            // In test mode only the batch size is sent, so the endpoint gets no position to start
            // from.
            if (!isTest)
            {
                requestUri += SelbeLix.WAP.Common.SelbeLixExtensions.FormatInvariantCulture("&startId={0}", startId);
            }

            // The relative query URI is resolved against BaseAddress, and the call completes once
            // headers arrive, so the body is read while ReadAsAsync deserializes it.
            HttpResponseMessage responseMessage = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead);
            // A non-success status throws HttpRequestException here, before any deserialization is
            // attempted.
            responseMessage.EnsureSuccessStatusCode();

            return await responseMessage.Content.ReadAsAsync<UsageRecordList>();
        }

        /// <summary>
        /// Same request shape as GetRecordsAsync, but the caller chooses the type the response body
        /// is read into.
        /// </summary>
        public async Task<T> GetEventRecordsAsync<T>(long lastId, int batchSize, bool isTest = false)
        {
            long startId = lastId + 1;
            string requestUri = SelbeLix.WAP.Common.SelbeLixExtensions.FormatInvariantCulture("?batchSize={0}", batchSize);
            if (!isTest)
            {
                requestUri += SelbeLix.WAP.Common.SelbeLixExtensions.FormatInvariantCulture("&startId={0}", startId);
            }

            HttpResponseMessage responseMessage = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead);
            responseMessage.EnsureSuccessStatusCode();

            return await responseMessage.Content.ReadAsAsync<T>();

        }

        public async Task<UsageRecordList> GetVConnectUsageRecordsAsync(long lastId, int batchSize, bool isTest = false)
        {
            string requestUri = SelbeLix.WAP.Common.SelbeLixExtensions.FormatInvariantCulture("?batchSize={0}", batchSize);
            if (!isTest)
            {
                // Unlike the other methods, this passes lastId unchanged under the name lastID, so
                // lastId 41 is sent as lastID=41.
                requestUri += SelbeLix.WAP.Common.SelbeLixExtensions.FormatInvariantCulture("&lastID={0}", lastId);
            }

            HttpResponseMessage responseMessage = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead);
            responseMessage.EnsureSuccessStatusCode();

            return await responseMessage.Content.ReadAsAsync<UsageRecordList>();
        }

        public void Dispose()
        {
            if (this.httpClient != null)
            {
                this.httpClient.Dispose();
                this.httpClient = null;
            }
        }
    }
}
