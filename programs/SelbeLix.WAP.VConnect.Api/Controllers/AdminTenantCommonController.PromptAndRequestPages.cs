/*
 * Serves paged, sorted and searched tables of prompt requests and request forms to a
 * DataTables-style client. GetAllUserPrompts builds a single query against the request-management
 * context in this order: fixed filters, a total count, sorting, free-text search, a filtered
 * count, and finally a Start/Length page that is mapped to output items. Ascending sorts use a
 * dynamic property path, while descending sorts go through ApplyFormOrder. The pending and
 * completed request pages differ only in the form state they pass to GetFormsPage.
 */
namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Http;

    using SelbeLix.WAP.VConnect.Api.Models;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.Deployments;
    using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Management.Automation;

    


    using Trisul.Workflows.Contracts.Models.RequestManagement;

    using System.Web.Http.Results;
    using SelbeLix.WAP.Common.VConnect;
    using System.Data.Entity;
    using System.Linq.Dynamic.Core;
    using Trisul.Workflows.RequestManagement.Data.Approval;
    using Trisul.Workflows.RequestManagement.DataContext;
    using Trisul.Workflows.WorkflowManagement.Data.WorkflowStatus;

    public abstract partial class AdminTenantCommonController : VConnectCommonController
    {
        public DataTablesQueryResult<PromptInfoOut> GetAllUserPrompts(string userId, DateTime? fromDateTime, PromptState? state, DataTablesQuery queryIn)
        {
            // When the database setting fails validation, the caller gets null rather than an
            // empty result.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }
            
            // A missing query is replaced with defaults so that the later OrderBy, Search and
            // paging checks can read its properties.
            queryIn = queryIn ?? new DataTablesQuery();

            // Maps a client column index to the property path given to dynamic LINQ. Column 1 is
            // the nested path "RelatedRequestForm.Title".
            Dictionary<int, string> columnNumbers = new Dictionary<int, string>()
            {
                {0, nameof(PromptRequestData.RelatedRequestFormId)},
                {1, nameof(PromptRequestData.RelatedRequestForm) + "." + nameof(PromptRequestData.RelatedRequestForm.Title)},
                {2, nameof(PromptRequestData.RequestedUserId)},
                {3, nameof(PromptRequestData.RequestedTime)},
                {4, nameof(PromptRequestData.State)}
            };

            var result = new DataTablesQueryResult<PromptInfoOut>();

            using (var rmsContext = GetRmsContext().DbContextFactory.Create())
            {
                // The related form is loaded with each prompt so that title sorting, title search
                // and the output mapping can all reach it.
                var query = rmsContext.PromptRequests.Include(nameof(PromptRequestData.RelatedRequestForm)).AsQueryable();

                if (!string.IsNullOrEmpty(userId))
                {
                    query = query.Where(x => x.RequestedUserId.ToLower().Equals(userId.ToLower()));
                }

                if (fromDateTime.HasValue)
                {
                    query = query.Where(x => x.RequestedTime >= fromDateTime);
                }

                if (state.HasValue)
                {
                    query = query.Where(x => x.State == state);
                }

                // TotalRecords counts rows after the user, date and state filters but before the
                // search text is applied.
                result.TotalRecords = query?.Count() ?? 0;


                if (queryIn.OrderBy != null && queryIn.OrderBy.Any())
                {
                    // Only the first sort entry is used. A missing column defaults to 0 and a
                    // missing direction defaults to ascending.
                    var order = queryIn.OrderBy.First();
                    var sortedColumn = order?.Column ?? 0;
                    var sortedDir = order?.Dir?.ToUpper() ?? "ASC";

                    // A column number outside 0–4 throws KeyNotFoundException here, before the
                    // direction is checked, even for descending sorts.
                    var sortProperty = columnNumbers[sortedColumn];
                    query = sortedDir == "ASC"
                        ? query.OrderBy(sortProperty)
                        : ApplyFormOrder(query, sortedColumn);
                }
                else
                {
                    query = query.OrderByDescending(x => x.RelatedRequestFormId);
                }

                // The search text is parsed in order. Whole numbers match a form id exactly, valid
                // emails match the user id, and anything else is a case-insensitive title
                // substring match.
                if (!string.IsNullOrEmpty(queryIn.Search.Value))
                {
                    if (int.TryParse(queryIn.Search.Value, out var relatedRequestFormId))
                    {
                        query = query.Where(x => x.RelatedRequestFormId == relatedRequestFormId);
                    }
                    else if (IsValidEmail(queryIn.Search.Value))
                    {
                        query = query.Where(x => x.RequestedUserId.ToLower().Equals(queryIn.Search.Value));
                    }
                    else
                    {
                        query = query.Where(x => x.RelatedRequestForm.Title.ToLower().Contains(queryIn.Search.Value.ToLower()));
                    }
                }

                // RecordsFiltered includes the search, so it is never larger than TotalRecords.
                result.RecordsFiltered = query?.Count() ?? 0;

                // Paging applies only when both Start and Length are set. For example, Start 20
                // and Length 10 return rows 21–30 of the sorted, filtered set.
                if (queryIn.Start != null && queryIn.Length != null)
                {
                    query = query?.Skip(queryIn.Start.Value)
                        .Take(queryIn.Length.Value);
                }

                // The query runs here, inside the context's lifetime, and each row is converted by
                // GetPromptInfoOut.
                result.Items = query.AsEnumerable().Select(GetPromptInfoOut).ToList();
            }

            return result;
        }

        /// <summary>
        /// Applies a descending order for columns 0–3. Any other column, including 4 (State), falls
        /// back to descending form id.
        /// </summary>
        private IQueryable<PromptRequestData> ApplyFormOrder(IQueryable<PromptRequestData> query, int sortedColumn)
        {
            switch (sortedColumn)
            {
                case 0:
                    return query.OrderByDescending(x => x.RelatedRequestFormId);
                case 1:
                    return query.OrderByDescending(x => x.RelatedRequestForm.Title);
                case 2:
                    return query.OrderByDescending(x => x.RequestedUserId);
                case 3:
                    return query.OrderByDescending(x => x.RequestedTime);
                default:
                    return query.OrderByDescending(x => x.RelatedRequestFormId);
            }
        }
        /// <summary>
        /// Pending and completed pages share GetFormsPage and pass only a different form state
        /// option.
        /// </summary>
        public DataTablesQueryResult<RequestFormOut> GetPendingRequests(DateTime? fromDateTime, DataTablesQuery queryIn)
        {
            return GetFormsPage(fromDateTime, queryIn, RequestFormOptionItems.InProgress);
        }
        public DataTablesQueryResult<RequestFormOut> GetCompletedRequests(DateTime? fromDateTime, DataTablesQuery queryIn)
        {
            return GetFormsPage(fromDateTime, queryIn, RequestFormOptionItems.Complete);
        }
    }
}
