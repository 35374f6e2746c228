/*
 * Persists call-log entries through the shared data context. Each add assigns a tracking id when
 * one is missing and saves at once. UpdateCallLog later finds the entry by that id to record the
 * call's outcome. Reads return the table as an unexecuted query.
 */
using System;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories
{
    /// <summary>
    /// Writes and reads the CallLogs table; every write is saved at once.
    /// </summary>
    public class CallLogsRepository
    {
        private readonly VConnectDataContext _dbContext;

        public CallLogsRepository(VConnectDataContext dbContext)
        {
            _dbContext = dbContext;
        }

        public IQueryable<CallLogData> GetCallLog()
        {
            // The query runs only when the caller enumerates it, so filters the caller adds run in
            // the database.
            return _dbContext.CallLogs;
        }

        public ICallLogData AddCallLogData(ICallLogData data)
        {
            // The copy's Id is reset so the database assigns a new identity, even when the source
            // carried one.
            var callLogData = new CallLogData(data) { Id = 0 };
            if (string.IsNullOrEmpty(callLogData.TrackingId))
            {
                // A missing tracking id is filled with a new GUID so UpdateCallLog can find this
                // entry later; the saved entity is returned so the caller can read it.
                callLogData.TrackingId = Guid.NewGuid().ToString();
            }

            _dbContext.CallLogs.Add(callLogData);
            _dbContext.SaveChanges();
            return callLogData;
        }

        /// <summary>
        /// Builds an entry stamped with this machine's name and the current UTC time, then stores
        /// it through AddCallLogData, which also assigns its tracking id.
        /// </summary>
        public ICallLogData AddCallLog(string subscriptionId, string callingUserId, string callingMethodName, string targetResourceName,
            string message = null, string targetData = null, bool isError = false)
        {
            return AddCallLogData(new CallLogData
            {
                SubscriptionId = subscriptionId,
                CallingUserId = callingUserId,
                CallingMethodName = callingMethodName,
                TargetResourceName = targetResourceName,
                Message = message,
                TargetData = targetData,
                IsError = isError,
                HostServer = Environment.MachineName,
                Timestamp = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Marks the entry with the outcome of its call; a null message keeps the one stored.
        /// </summary>
        public void UpdateCallLog(string trackingId, bool isError, string message = null)
        {
            // Only the first entry with this tracking id is changed.
            var callLogData = _dbContext.CallLogs.FirstOrDefault(c => c.TrackingId == trackingId);
            if (callLogData == null)
            {
                // An unknown tracking id is ignored; no error is raised and nothing is saved.
                return;
            }

            callLogData.IsError = isError;
            if (message != null)
            {
                callLogData.Message = message;
            }

            _dbContext.SaveChanges();
        }
    }
}
