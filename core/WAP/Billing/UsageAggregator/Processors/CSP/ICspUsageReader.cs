/*
 * Reads hourly Azure utilization for one customer subscription from Partner Center, one time
 * window at a time, and reports where the next read should start. Initialize must run before Read:
 * it takes settings from a dictionary, applies defaults, validates them and signs in to build the
 * partner operations object that Read queries. The position travels as JSON text of
 * AzureUsageLastId, holding a window start and end plus an optional continuation token, which Read
 * advances after each query. SubscriptionsToProcessState is the entry type of the processor's
 * stored work list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using SelbeLix.Csp;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Store.PartnerCenter;
using Microsoft.Store.PartnerCenter.Extensions;
using Microsoft.Store.PartnerCenter.Models.Utilizations;
using AuthenticationToken = Microsoft.Store.PartnerCenter.AuthenticationToken;
using Microsoft.Store.PartnerCenter.Models;
using Microsoft.Store.PartnerCenter.RequestContext;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.CSP
{
    public class CspUsageReader : ISourceReader<AzureUtilizationRecord>
    {
        private string _customerId;
        private string _subscriptionId;
        private string _applicationId;
        private string _userName;
        private string _password;
        private string _commonDomain;
        private string _resourceUrl;
        private string _tenantAuthority;
        private string _numberOfDaysOfUsageAsString;
        private string _numberOfHoursOfNoUsageAsString;
        /// <summary>
        /// Filled from the string forms by Validate; they stay 0 until Initialize has run.
        /// </summary>
        private int _numberOfDaysOfUsage;
        private int _numberOfHoursOfNoUsage;


        private IDictionary<string, string> _settings;
        private ILogWriter _logWriter;

        /// <summary>
        /// Set by Initialize, and every query in Read goes through it.
        /// </summary>
        private IAggregatePartner _userPartnerOperations;

        public CspUsageReader(ILogWriter logWriter)
        {
            _logWriter = logWriter;
        }

        /// <summary>
        /// Returns false, without validating or signing in, when any of the five required keys is
        /// absent. Defaults fill only absent keys. A key present with a null or empty value is
        /// kept, and Validate throws for it where it checks that value.
        /// </summary>
        public bool Initialize(IDictionary<string, string> settings)
        {
            _settings = settings;
            if (!_settings.TryGetValue("CustomerId", out _customerId) || !_settings.TryGetValue("AzureSubscriptionId", out _subscriptionId)
                || !_settings.TryGetValue("AadUsername", out _userName) || !_settings.TryGetValue("AadAppId", out _applicationId)
                || !_settings.TryGetValue("AadPassword", out _password))
            {
                return false;
            }

            if (!_settings.TryGetValue("ResourceUrl", out _resourceUrl))
            {
                _resourceUrl = "https://api.partnercenter.microsoft.com";
            }

            if (!_settings.TryGetValue("TenantAuthority", out _tenantAuthority))
            {
                _tenantAuthority = "https://login.windows.net";
            }

            if (!_settings.TryGetValue("CommonDomain", out _commonDomain))
            {
                _commonDomain = "common";
            }

            if (!_settings.TryGetValue("NumberOfDaysOfUsage", out _numberOfDaysOfUsageAsString))
            {
                _numberOfDaysOfUsageAsString = "365";
            }

            if (!_settings.TryGetValue("NumberOfHoursOfNoUsage", out _numberOfHoursOfNoUsageAsString))
            {
                _numberOfHoursOfNoUsageAsString = "2";
            }

            Validate();
            InitializeUserPartnerOperations();

            return true;
        }

        /// <summary>
        /// Signs in with the user credentials through CspConnection and wraps the access token and
        /// its expiry into partner credentials. This class requests the token only here.
        /// </summary>
        private void InitializeUserPartnerOperations()
        {
            var cspConnection = new CspConnection();
            cspConnection.Initialize(_applicationId, _userName, _password, _commonDomain);
            var authenticationResult = cspConnection.GetAuthenticationResult();
            var credentials = PartnerCredentials.Instance.GenerateByUserCredentials(
                _applicationId, new AuthenticationToken(authenticationResult.AccessToken,
                    authenticationResult.ExpiresOn));
            _userPartnerOperations = PartnerService.Instance.CreatePartnerOperations(credentials);
        }


        /// <summary>
        /// Customer id and common domain are not checked. The two counts must parse as integers,
        /// and parsing fills the int fields Read uses.
        /// </summary>
        private void Validate()
        {
            if (string.IsNullOrEmpty(_subscriptionId))
            {
                throw new ArgumentException("SubscriptionId is invalid.");
            }

            if (string.IsNullOrEmpty(_userName))
            {
                throw new ArgumentException("Username is invalid.");
            }

            if (string.IsNullOrEmpty(_applicationId))
            {
                throw new ArgumentException("ApplicationId is invalid.");
            }

            if (string.IsNullOrEmpty(_password))
            {
                throw new ArgumentException("Password is invalid.");
            }
            
            if (string.IsNullOrEmpty(_resourceUrl))
            {
                throw new ArgumentException("ResourceUrl is invalid.");
            }

            if (string.IsNullOrEmpty(_tenantAuthority))
            {
                throw new ArgumentException("TenantAuthority is invalid.");
            }

            if (!int.TryParse(_numberOfDaysOfUsageAsString, out _numberOfDaysOfUsage))
            {
                throw new ArgumentException("NumberOfDaysOfUsage is invalid.");
            }

            if (!int.TryParse(_numberOfHoursOfNoUsageAsString, out _numberOfHoursOfNoUsage))
            {
                throw new ArgumentException("NumberOfHoursOfNoUsage is invalid.");
            }
        }

        /// <summary>
        /// Returns one batch plus the next position. Without a position it starts from a new
        /// AzureUsageLastId built from the days setting.
        /// </summary>
        public SourceDataCollection<AzureUtilizationRecord> Read(string lastId, int readBatchSize)
        {
            var data = new CspUsageRecord(_numberOfDaysOfUsage, _numberOfHoursOfNoUsage);

            var azureLastId = lastId != null ? AzureUsageLastId.FromJson(lastId) : new AzureUsageLastId(_numberOfDaysOfUsage, 1);

            // With no pending continuation token, a window starting within the last
            // NumberOfHoursOfNoUsage hours is not queried. With 2 hours and a current time of
            // 10:30, a start of 09:00 is after 08:30, so the same position comes back with
            // IsSuspendProcessing set and no data.
            if (azureLastId.ReportedStartTime >= DateTime.UtcNow.AddHours(-_numberOfHoursOfNoUsage) && azureLastId.ContinuationToken == null)
            {
                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    _logWriter.WriteInfo("AzureUsageReader.Read", "Not reading, since the time is too soon for usage to appear.");
                }
                data.AzureLastId = azureLastId;
                data.IsSuspendProcessing = true;
                return data;
            }

            var payload = Read(azureLastId.ReportedStartTime, azureLastId.ReportedEndTime,
                readBatchSize, azureLastId.ContinuationToken);

            // More pages remain, so the text after "&continuationToken=" is kept as the token; 19
            // is the length of that marker.
            if (!string.IsNullOrEmpty(payload.nextLink))
            {
                var index = payload.nextLink.IndexOf("&continuationToken=", StringComparison.Ordinal) + 19;
                azureLastId.ContinuationToken = payload.nextLink.Substring(index, payload.nextLink.Length - index);
            }
            else
            {
                // The window is finished: the next one starts at this end and spans
                // NumberOfHoursOfNoUsage hours, so 06:00–08:00 with 2 hours is followed by
                // 08:00–10:00.
                azureLastId.ContinuationToken = null;
                azureLastId.ReportedStartTime = azureLastId.ReportedEndTime;
                azureLastId.ReportedEndTime = azureLastId.ReportedStartTime.AddHours(_numberOfHoursOfNoUsage);
            }

            data.Data = payload.value;
            data.AzureLastId = azureLastId;

            // In debug builds only, logs the advanced window with both times URL-encoded.
            if (BillingBuildConfigurationHelper.IsDebug())
            {
                var startTime = HttpUtility.UrlEncode(
                    azureLastId.ReportedStartTime.ToString("yyyy-MM-dd HH:00:00Z", CultureInfo.InvariantCulture));
                var endTime = HttpUtility.UrlEncode(azureLastId.ReportedEndTime.ToString("yyyy-MM-dd HH:00:00Z",
                    CultureInfo.InvariantCulture));
                _logWriter.WriteInfo("AzureUsageReader.Read",
                    $"End Azure Query-> COUNT: {data.Data?.Count} LastId Start Time: {startTime} LastId End Time: {endTime} LastId Continuation Token: {Safe(azureLastId.ContinuationToken)}");
            }

            return data;
        }

        /// <summary>
        /// Equal start and end are allowed; an end before the start throws. Without a token a fresh
        /// hourly query is made with batchSize as its size. With a token the query seeks the next
        /// page and batchSize is not used. The enumerator then walks every page and concatenates
        /// their items, so one call can return more than one page.
        /// </summary>
        public CspUsagePayload Read(DateTime reportedStartTimeInUtc, DateTime reportedEndTimeInUtc, int batchSize, string continuationToken  = null)
        {
            var azureUtilizationRecords = new List<AzureUtilizationRecord>();

            if (reportedEndTimeInUtc < reportedStartTimeInUtc)
            {
                throw new ArgumentException(
                    "Invalid date range for ReportedStartTimeInUtc and ReportedEndTimeInUtc");
            }

            ResourceCollection<AzureUtilizationRecord> azureUtilization = null;

            if (string.IsNullOrEmpty(continuationToken))
            {
                azureUtilization =
                    _userPartnerOperations.Customers[_customerId].Subscriptions[_subscriptionId].Utilization.Azure
                        .Query(reportedStartTimeInUtc, reportedEndTimeInUtc,
                            AzureUtilizationGranularity.Hourly, true, batchSize);
            }
            else
            {
                azureUtilization =
                    _userPartnerOperations.Customers[_customerId].Subscriptions[_subscriptionId].Utilization.Azure
                        .Seek(continuationToken, Microsoft.Store.PartnerCenter.Models.Query.SeekOperation.Next);
            }

            var utilizationEnumerator = _userPartnerOperations.Enumerators.Utilization.Azure.Create(azureUtilization);

            var page = 1;

            while (utilizationEnumerator.HasValue)
            {
                _logWriter.WriteInfo(
                    string.Format(CultureInfo.InvariantCulture, "Azure Utilization Records Page: {0}", page++));
                azureUtilizationRecords.AddRange(utilizationEnumerator.Current.Items.ToList());
                utilizationEnumerator.Next();
            }

            return new CspUsagePayload {value = azureUtilizationRecords};
        }
        
        /// <summary>
        /// Removes curly braces from the token for the log line; a null token stays null.
        /// </summary>
        private string Safe(string continuationToken)
        {
            return continuationToken?.Replace("{", "").Replace("}", "");
        }
    }

    /// <summary>
    /// Work-list entry that the processor stores as JSON; the public parameterless constructor lets
    /// Json.NET create entries when the list is read back.
    /// </summary>
    public class SubscriptionsToProcessState
    {
        public string CustomerId { get; set; }
        public string SubscriptionId { get; set; }
        public bool IsProcessed { get; set; }

        public SubscriptionsToProcessState()
        {
        }
    }
}
