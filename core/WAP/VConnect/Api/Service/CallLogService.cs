/*
 * Serves a paged, filtered and sorted list of call logs for a grid. GetCallLogs opens a
 * repository, takes the full call-log query from a CallLogsRepository built on that repository's
 * data context, and passes it to GetCallLogByFilter. That method narrows the query by
 * subscription, resource name, user, time window and error flag, then counts the matches.
 * FilterLogsByData sorts by a column name that GetSortPropertyName maps from the grid's sort key
 * and applies the free-text search. The query is then counted again and one page is read, all
 * while the repository is still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.DataContracts;
using System.Linq.Dynamic.Core;
using Microsoft.WindowsAzure.Management.Models;


namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class CallLogService : AbstractService
    {
        private readonly IVConnectRepositoryFactory _repositoryFactory;

        /// <summary>
        /// isAdmin goes only to AbstractService; nothing in this class reads it.
        /// </summary>
        public CallLogService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin)
            : base(isAdmin)
        {
            this._repositoryFactory = repositoryFactory;
        }

        public QueryResult<CallLogOut> GetCallLogs(CallLogFilter callLogFilter, Query gridOptions)
        {
            QueryResult<CallLogOut> response = new QueryResult<CallLogOut>();
            // The repository must be a VConnectDataContext, because it is cast to one to build the
            // CallLogsRepository; any other implementation throws InvalidCastException.
            using (IVConnectRepository repository = this._repositoryFactory.Create())
            {
                // all
                IQueryable<CallLogData> allCallLogs = new CallLogsRepository((VConnectDataContext)repository).GetCallLog();

                // get logs based on filter
                response = this.GetCallLogByFilter(repository, allCallLogs, callLogFilter, gridOptions);
            } // using


            return response;
        }

        /// <summary>
        /// filterLog must not be null, and each of its string filters is skipped when null or
        /// empty. The subscription id must match exactly, while resource name and user id match as
        /// substrings.
        /// </summary>
        private QueryResult<CallLogOut> GetCallLogByFilter(IVConnectRepository repository, IQueryable<CallLogData> logs, CallLogFilter filterLog, Query grid)
        {
            //default
            Query options = grid ?? new Query();

            QueryResult<CallLogOut> queryResult = new QueryResult<CallLogOut>();
             List<CallLogOut> outputLog = new List<CallLogOut>();

            //filter logs
            if (!string.IsNullOrEmpty(filterLog.SubscriptionId))
            {
                logs = logs.Where(e => e.SubscriptionId.Equals(filterLog.SubscriptionId));
            }

            if(!string.IsNullOrEmpty(filterLog.TargetResourceName))
            {
                logs = logs.Where(e => e.TargetResourceName.Contains(filterLog.TargetResourceName));
            }

            if (!string.IsNullOrEmpty(filterLog.CallingUserId))
            {
                logs = logs.Where(e => e.CallingUserId.Contains(filterLog.CallingUserId));
            }

            // The window defaults to the last hour, and an empty Timestamp or a value not among
            // the cases below keeps that default. For example, last_week requested at 12:00 UTC on
            // a Friday keeps entries stamped from 12:00 UTC on the previous Friday onward.
            DateTime dateToSearch = DateTime.UtcNow.AddHours(-1);
            //hours
            if (!string.IsNullOrEmpty(filterLog.Timestamp))
            {
                switch (filterLog.Timestamp)
                {
                    case "last_1_hour":
                        dateToSearch = DateTime.UtcNow.AddHours(-1);
                        break;
                    case "last_6_hour":
                        dateToSearch = DateTime.UtcNow.AddHours(-6);
                        break;
                    case "last_1_day":
                        dateToSearch = DateTime.UtcNow.AddDays(-1);
                        break;
                    case "last_week":
                        dateToSearch = DateTime.UtcNow.AddDays(-7);
                        break;
                    case "last_2_weeks":
                        dateToSearch = DateTime.UtcNow.AddDays(-14);
                        break;
                    case "last_month":
                        dateToSearch = DateTime.UtcNow.AddMonths(-1);
                        break;
                }
            }

            
            // This filter is always applied, so no request returns entries older than one month.
            // The cutoff is a UTC time compared directly with the stored timestamps.
            logs = logs.Where(e => e.Timestamp >= dateToSearch);

            if (filterLog.IsShowErrorLogsOnly)
            {
                logs = logs.Where(e => e.IsError);
            }

            //total count
            queryResult.totalCount = logs.Count();

            // filter based on search and sort
            logs = this.FilterLogsByData(logs, options);
                        

            // filter count after query
            queryResult.filteredTotalCount = logs.Count();

            //skip and take
            logs = logs.Skip(options.Skip ?? 0).Take(options.Take ?? 25);

            // totalCount is taken before the text search and filteredTotalCount after it. Paging
            // defaults to Skip 0 and Take 25, so 60 matches with no paging options read only items
            // 1 to 25 here.
            foreach (var item in logs.ToList())
            {
                CallLogOut log = new CallLogOut(item);

                outputLog.Add(log);
            }

            queryResult.items = outputLog;

            return queryResult; 
        }


        // filters the logs based on serach and sorting parameters
        private IQueryable<CallLogData> FilterLogsByData(IQueryable<CallLogData> logs, Query query)
        {
            // Any direction other than asc (compared case-insensitively), or no direction at all,
            // sorts descending. The result is a string such as Timestamp desc, parsed by
            // System.Linq.Dynamic.Core.
            var propertyName = GetSortPropertyName(query);
            if (query.SortDirection != null && query.SortDirection.ToLower() == "asc")
                logs = logs.OrderBy(propertyName + " asc");
            else
                logs = logs.OrderBy(propertyName + " desc");

            // The search text is matched only against CallingMethodName, as a substring.
            if (!string.IsNullOrEmpty(query.Filter))
            {
                logs = logs.Where(e => e.CallingMethodName.Contains(query.Filter));
            }
            return logs;
        }

        /// <summary>
        /// Maps the grid's sort key to the property name used in the dynamic OrderBy. A blank key
        /// sorts by success, and a key not in the map, including one that differs only in case,
        /// throws ApplicationException.
        /// </summary>
        private static string GetSortPropertyName(Query query)
        {
            Dictionary<string, string> fieldMap = new Dictionary<string, string> {
                { "success", "success" },
                { "callingMethodName", "callingMethodName" },
                { "callingUserId", "callingUserId" },
                { "method", "method" },
                { "isError", "IsError" },
                { "timestamp", "Timestamp" },
                { "targetResourceName", "TargetResourceName" }
            };

            var sortProperty = query.SortProperty;
            if (string.IsNullOrWhiteSpace(sortProperty)) {
                sortProperty = "success";
            }
            if(!fieldMap.ContainsKey(sortProperty))
            {
                throw new ApplicationException("Invalid Sort Property Name: " + sortProperty);
            }

            return fieldMap[sortProperty];
        }
    }
}
