/*
 * Builds one server-side page of request forms for a DataTables-style grid. GetFormsPage opens a
 * context from GetRmsContext and narrows the forms by submission date and status group. It then
 * counts them, sorts them, applies the search box and counts again, and finally pages with Skip
 * and Take. Sorting uses ApplyFormOrder for descending order, and IsValidEmail decides whether
 * search text is treated as a submitter address. The order matters: the total count ignores the
 * search text, while the filtered count includes it but not the paging.
 */
using SelbeLix.License;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.Api.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Services;
using Microsoft.Azure.Management.Compute.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Runtime.Caching;
using Newtonsoft.Json.Schema;
using NewtonResolver = Newtonsoft.Json.Serialization.DefaultContractResolver;
using System.Web.Http.Results;
using System.Web.Http.Routing;
using SelbeLix.WAP.SpfClient.Common;
using Microsoft.Rest;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Azure.Management.Compute;
using Microsoft.Azure.Management.Websites;
using Microsoft.Azure.Management.Sql;
using Microsoft.Azure.Management.Storage;
using Microsoft.Azure.Management.Network;
using VMware.Vim;
using VMware.Vim.Extensions;
using SimpleClient;
using VimClient = SimpleClient.VimClient;
using Trisul.Workflows.RequestManagement.DataContext;
using Trisul.Workflows.RequestManagement.Data.Submission;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.RequestManagementService.DataContext;
using Trisul.Workflows.RequestManagementService.Data.Mapping;
using Trisul.Workflows.RequestManagementService.BusinessLogic;
using Trisul.Workflows.RequestManagementService;
using SelbeLix.WAP.Common.VConnect;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.RequestManagement.Data.FormDefinition;
using System.Web.Helpers;
using System.Data.Entity;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using Microsoft.Azure.Management.Network.Models;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public abstract partial class AdminTenantCommonController: VConnectCommonController
    {
        private DataTablesQueryResult<RequestFormOut> GetFormsPage(DateTime? fromDate, DataTablesQuery dataTablesQuery, string filter)
        {
            // Maps a grid column index to a property name for the string-based OrderBy from
            // System.Linq.Dynamic.Core; the indexes match the cases in ApplyFormOrder.
            var dictionaryOrderColumns = new Dictionary<int, string>()
                {
                    { 0,"Id" },
                    { 1,"Title" },
                    { 2,"SubmittedByUserId" },
                    { 3,"SubmittedDate" },
                    { 4,"FormState" }
                };

            // A null query is replaced by defaults because the steps below read its OrderBy,
            // Search, Start and Length.
            dataTablesQuery = dataTablesQuery ?? new DataTablesQuery();

            var results = new DataTablesQueryResult<RequestFormOut>();

            // The query must be run before this using block disposes the context.
            using (var entity = GetRmsContext().DbContextFactory.Create())
            {
            IQueryable<RequestForm> requestFormQuery = entity.RequestForms.AsQueryable();

            // The date bound is inclusive.
            if (fromDate.HasValue)
                requestFormQuery = requestFormQuery.Where(d => d.SubmittedDate >= fromDate);

            // Any filter value other than these two adds no status restriction; InProgress covers
            // Waiting, Accepted and Forwarded, and Complete covers Rejected, Error, Failed and
            // Completed.
            if (filter == RequestFormOptionItems.InProgress)
                requestFormQuery = requestFormQuery.Where(r => r.FormState == RequestFormState.Waiting || r.FormState == RequestFormState.Accepted || r.FormState == RequestFormState.Forwarded);
            else if (filter == RequestFormOptionItems.Complete)
                requestFormQuery = requestFormQuery.Where(r => r.FormState == RequestFormState.Rejected || r.FormState == RequestFormState.Error || r.FormState == RequestFormState.Failed || r.FormState == RequestFormState.Completed);

            // Counted after the date and status filters but before the search text, so this is the
            // unsearched total.
            results.TotalRecords = requestFormQuery != null ? requestFormQuery.Count() : 0;

            // Apply sorting
            if (dataTablesQuery.OrderBy.AnyAndNotNull())
            {
                // Only the first sort entry is used; any further sort columns are ignored.
                var orderBy = dataTablesQuery.OrderBy.First();

                var columnNumber = orderBy?.Column ?? 0;

                // ToUpper lets "asc" match too; any other direction, such as "desc", sorts
                // descending.
                var direction = orderBy?.Dir?.ToUpper() ?? "ASC";

                var sortColumn = dictionaryOrderColumns[columnNumber];

                // Ascending sorts by column name through the dictionary, while descending uses the
                // typed switch in ApplyFormOrder.
                requestFormQuery = direction == "ASC"
                    ? requestFormQuery.OrderBy(sortColumn)
                    : ApplyFormOrder(requestFormQuery, columnNumber);
            }
            else
            {
                // With no sort requested, the newest Id comes first, so paging still runs over an
                // ordered query.
                requestFormQuery = requestFormQuery.OrderByDescending(r => r.Id);
            }

            // Apply search filter
            if (!string.IsNullOrEmpty(dataTablesQuery.Search.Value))
            {
                int intValue;
                // Numeric text such as "42" matches only Id 42; it is never matched against
                // titles.
                if (int.TryParse(dataTablesQuery.Search.Value, out intValue))
                {
                    requestFormQuery = requestFormQuery.Where(r => r.Id == intValue);
                }
                else if (IsValidEmail(dataTablesQuery.Search.Value))
                {
                    // Text in address form is compared case-insensitively for an exact match with
                    // the submitter.
                    requestFormQuery = requestFormQuery.Where(r =>
                         r.SubmittedByUserId.ToLower().Equals(dataTablesQuery.Search.Value.ToLower()));
                }
                else
                {
                    // Any other text is a case-insensitive substring match on the title.
                    requestFormQuery = requestFormQuery.Where(r =>
                        r.Title.ToLower().Contains(dataTablesQuery.Search.Value.ToLower()));
                }
            }

            // Counted after the search text but before paging.
            results.RecordsFiltered = requestFormQuery != null ? requestFormQuery.Count() : 0;

            // Apply pagination
            if (dataTablesQuery.Start.HasValue && dataTablesQuery.Length.HasValue)
            {
                // Paging needs both values; for example, Start 20 with Length 10 returns the 21st
                // to 30th forms of the sorted, filtered set.
                requestFormQuery = requestFormQuery?.Skip(dataTablesQuery.Start.Value).Take(dataTablesQuery.Length.Value);
            }

            // ToList runs the query while the context is still open.
            requestFormQuery.ToList().ForEach(rq =>
            {
            });

            }

            return results;
        }

        /// <summary>
        /// Descending counterpart of the column dictionary; any unknown column number falls back to
        /// Id.
        /// </summary>
        private IQueryable<RequestForm> ApplyFormOrder(IQueryable<RequestForm> requestformTable, int columnNumber)
        {
            switch (columnNumber)
            {
                case 0:
                    return requestformTable.OrderByDescending(i => i.Id);
                case 1:
                    return requestformTable.OrderByDescending(i => i.Title);
                case 2:
                    return requestformTable.OrderByDescending(i => i.SubmittedByUserId);
                case 3:
                    return requestformTable.OrderByDescending(i => i.SubmittedDate);
                case 4:
                    return requestformTable.OrderByDescending(i => i.FormState);
                default:
                    return requestformTable.OrderByDescending(i => i.Id);
            }
        }

        private static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}
