/*
 * Pages, filters and sorts customer request forms for a DataTables-style grid, reading them
 * through a database context that GetRequestForms2 opens from GetRmsContext() and disposes.
 * GetRequestForms2 narrows the forms by submitter, date and view, counts them, orders them,
 * applies the search box, counts again and then takes one page. Descending sorts go through
 * OrderRequestForms, and the search box uses IsValidEmail to choose email matching. Any exception
 * is logged through UpdateCallLogMessageStatus and turned into a null result.
 */
using SelbeLix.Api;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.Contracts.Models.RequestManagement.DataContracts;
using Trisul.Workflows.RequestManagement.Data.Submission;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using Microsoft.Rest.Azure.OData;
using Newtonsoft.Json.Linq;
using Trisul.Workflows.RequestManagement.Models;
using Trisul.Workflows.RequestManagement.Services;
using ExpressionType = System.Linq.Expressions.ExpressionType;
using System.Resources;
using System.Web;
using System.Net.Mail;
using System.Web.Http.Cors;


namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        #region Customer Service Request Data Tables - Operations

        [CallLog]
        private DataTablesQueryResult<RequestFormOut> GetRequestForms2(string tenants, DateTime? createdAt, DataTablesQuery dtQuery, string view)
        {
            try
            {
                UpdateCallLogMessageStatus($"Starting Request Management query: {view}");
                dtQuery = dtQuery ?? new DataTablesQuery();
                var result = new DataTablesQueryResult<RequestFormOut>();
                // Maps a DataTables column index to a property name for the dynamic ascending
                // sort; only indexes 0 to 4 exist here.
                var columnToSortString = new Dictionary<int, string> { [0] = "Id", [1] = "Title", [2] = "SubmittedByUserId", [3] = "SubmittedDate", [4] = "FormState" };

                using (var context = GetRmsContext().DbContextFactory.Create())
                {
                    var forms = context.RequestForms.AsQueryable();
                    if (!string.IsNullOrEmpty(tenants))
                    {
                        var tenantList = tenants.Split(',').ToList();
                        tenantList = tenantList.ConvertAll(d => d.ToLower());
                        // The lowercased list is compared with the lowercased SubmittedByUserId,
                        // so the tenant match ignores case.
                        forms = forms.Where(k => tenantList.Contains(k.SubmittedByUserId.ToLower()));
                    }

                    if (createdAt.HasValue)
                        forms = forms.Where(k => (DateTime?)k.SubmittedDate >= createdAt);

                    // Only the exact strings "complteted" and "pending" select a state filter; any
                    // other view, including null, leaves every state in.
                    if (view == "complteted")
                    {
                        forms = forms.Where(k => k.FormState == RequestFormState.AdminCompleted || k.FormState == RequestFormState.Canceled || k.FormState == RequestFormState.Denied);
                        UpdateCallLogMessageStatus("Applied completed request filter");
                    }
                    else if (view == "pending")
                    {
                        forms = forms.Where(k => k.FormState == RequestFormState.SubmittedNotApproved || k.FormState == RequestFormState.OrderCancelled || k.FormState == RequestFormState.ApprovedPendingExecution || k.FormState == RequestFormState.AdminExecutionFailed);
                        UpdateCallLogMessageStatus("Applied pending request filter");
                    }

                    // TotalRecords is counted after the tenant, date and view filters but before
                    // the search box.
                    result.TotalRecords = forms == null ? 0 : forms.Count();

                    if (dtQuery.OrderBy.Any())
                    {
                        var order = dtQuery.OrderBy.First();
                        var column = order?.Column ?? 0;
                        // A missing direction counts as "DESC"; any other value, such as "asc",
                        // falls through to the ascending dynamic OrderBy.
                        var direction = order?.Dir?.ToUpper() ?? "DESC";
                        // A column outside 0 to 4 makes this lookup throw, and the catch below
                        // then returns null.
                        var columnName = columnToSortString[column];

                        // Descending order uses typed lambdas in OrderRequestForms, while
                        // ascending order passes the property name to System.Linq.Dynamic.Core.
                        forms = direction == "DESC" ? OrderRequestForms(forms, column) : forms.OrderBy(columnName);
                    }
                    else
                    {
                        forms = forms.OrderByDescending(r => r.Id);
                    }


                    if (!string.IsNullOrEmpty(dtQuery.Search.Value))
                    {
                        var id = 0;
                        if (int.TryParse(dtQuery.Search.Value, out id))
                        {
                            //search for Id match
                            forms = forms.Where(k => k.Id == id);
                        }

                        else if (IsValidEmail(dtQuery.Search.Value))
                        {
                            // The submitter column is lowercased here, but the search value is
                            // compared exactly as typed.
                            forms = forms.Where(k => k.SubmittedByUserId.ToLower().Equals(dtQuery.Search.Value));
                        }
                        else
                            forms = forms.Where(k => k.Title.ToLower().Contains(dtQuery.Search.Value.ToLower()));

                    }

                    // RecordsFiltered is counted after the search but before paging, so the grid
                    // can show how many rows matched overall.
                    result.RecordsFiltered = forms == null ? 0 : forms.Count();

                    // Paging happens only when both Start and Length are given; otherwise every
                    // matching row is returned.
                    if (dtQuery.Start != null && dtQuery.Length != null)
                        forms = forms?.Skip(dtQuery.Start.Value).Take(dtQuery.Length.Value);

                    // The query runs here, and each entity is copied into a RequestFormOut with
                    // six of its fields.
                    forms.ToList().ForEach(row => result.Items.Add(new RequestFormOut { Id = row.Id, Title = row.Title, RequestDefinitionId = row.RequestDefinitionId, FormState = row.FormState, SubmittedByUserId = row.SubmittedByUserId, SubmittedDate = row.SubmittedDate }));
                }

                UpdateCallLogMessageStatus("Completing Request Management query");
                return result;
            }
            catch (Exception e)
            {
                UpdateCallLogMessageStatus("Request Management Exception:" + e.Message);
            }
            // Reached only after an exception, so callers get null rather than an empty result.
            return null;
        }

        private IQueryable<RequestForm> OrderRequestForms(IQueryable<RequestForm> forms, int column)
        {
            // Every case sorts descending; an unknown column falls back to Id.
            switch (column)
            {
                case 0:
                    return forms.OrderByDescending(r => r.Id);
                case 1:
                    return forms.OrderByDescending(r => r.Title);
                case 2:
                    return forms.OrderByDescending(r => r.SubmittedByUserId);
                case 3:
                    return forms.OrderByDescending(r => r.SubmittedDate);
                case 4:
                    return forms.OrderByDescending(r => r.FormState);
                default:
                    return forms.OrderByDescending(r => r.Id);
            }

        }
        private static bool IsValidEmail(string email)
        {
            try
            {
                // MailAddress throws on input it cannot parse, and the catch below turns that into
                // false.
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        private IOperationsRepository CreateOperationsRepository()
        {
            // Each call builds a new SQL-backed repository over the controller's
            // RepositoryFactory.
            var provider = new SqlOperationsRepository(RepositoryFactory);
            return provider;
        }

        #endregion
    }
}
