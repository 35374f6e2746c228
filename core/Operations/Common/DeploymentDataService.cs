/*
 * Turns grid query options and a time-window label into repository calls for deployments and their
 * operations. GetAllDeployments maps the label to a UTC cutoff. GetSortProperty then builds a
 * "Column ascending|descending" string from an allow-listed column, and GetFilterExpression builds
 * a CreatedOn cutoff predicate, optionally joined with a name match. These go with Skip and Take
 * to the repository. The other methods pass status or deployment-id predicates straight to the
 * injected repository, which is the only state an instance holds.
 */
using Microsoft.WindowsAzure.Management.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SelbeLix.Operations.Common
{
    public class DeploymentDataService
    {
        private IOperationsRepository _repository;

        public DeploymentDataService(IOperationsRepository repository)
        {
            _repository = repository;
        }

        public IDeploymentData GetDeployment(long deploymentId)
        {
            return _repository.GetDeployment(deploymentId);
        }

        public QueryResult<IDeploymentData> GetAllDeployments(Query gridOptions, string timestampValue)
        {
            DateTime timestamp;
            if (timestampValue == "8 hrs")
            {
                // The "8 hrs" label reaches back eight hours.
                timestamp = DateTime.UtcNow.AddHours(-8);
            }
            else if (timestampValue == "24 hrs")
            {
                timestamp = DateTime.UtcNow.AddDays(-1);
            }
            else if (timestampValue == "7 days")
            {
                timestamp = DateTime.UtcNow.AddDays(-7);
            }
            else if (timestampValue == "14 days")
            {
                timestamp = DateTime.UtcNow.AddDays(-14);
            }
            else if (timestampValue == "1 month")
            {
                // AddMonths keeps the calendar day where it can, so this window spans 28 to 31
                // days depending on the current date.
                timestamp = DateTime.UtcNow.AddMonths(-1);
            }
            else
            {
                // Any other label, including null or a variant such as "8hrs", falls back to one
                // hour.
                timestamp = DateTime.UtcNow.AddHours(-1);
            }

            var sortProp = GetSortProperty(gridOptions);
            var filterExpression = GetFilterExpression(gridOptions, timestamp);
            return _repository.GetDeploymentsWithSortAndFilter(filterExpression, sortProp
                , gridOptions.Skip, gridOptions.Take);
        }

        /// <summary>
        /// days is added to the current time, so it must be negative to look back; the default -7
        /// keeps deployments created in the last seven days.
        /// </summary>
        public QueryResult<IDeploymentData> GetAllAvailableDeployments(int days = -7)
        {
            var filterExpression = GetDeploymentFilterExpression(DateTime.UtcNow.AddDays(days));
            return _repository.GetAllDeploymentsWithSortAndFilter(filterExpression);
        }

        /// <summary>
        /// Builds p =&gt; p.CreatedOn &gt;= fromDate as an expression tree rather than a delegate,
        /// so the repository receives the comparison as data with fromDate embedded as a constant.
        /// </summary>
        public static Expression<Func<IDeploymentData, bool>> GetDeploymentFilterExpression(DateTime fromDate)
        {
            ParameterExpression arg = Expression.Parameter(typeof(IDeploymentData), "p");
            var compExp = Expression.GreaterThanOrEqual(Expression.Property(arg, typeof(IDeploymentData).GetMethod("get_CreatedOn")), Expression.Constant(fromDate), false, typeof(DateTime).GetMethod("op_GreaterThanOrEqual"));
            return Expression.Lambda<Func<IDeploymentData, bool>>(compExp, new ParameterExpression[] { arg });
        }

        public static string GetSortProperty(Query gridOptions)
        {
            string field = GetSortColumnMap(gridOptions);
            string sortProp;
            // Direction is matched ignoring case, and anything except "desc", including null,
            // sorts ascending. SortProperty "Status" with "DESC" yields "Status descending".
            if (gridOptions.SortDirection != null && gridOptions.SortDirection.ToLower() == "desc")
            {
                sortProp = field + " descending";
            }
            else
            {
                sortProp = field + " ascending";
            }
            return sortProp;
        }

        public static Expression<Func<IDeploymentData, bool>> GetFilterExpression(Query gridOptions, DateTime fromDate)
        {
            Expression<Func<IDeploymentData, bool>> filterQuery = null;
            if (!string.IsNullOrEmpty(gridOptions.Filter))
            {
                ParameterExpression arg = Expression.Parameter(typeof(IDeploymentData), "p");
                // The name test reads Filter from the Query object held as a constant, so the text
                // is fetched when the expression runs rather than copied while it is built.
                // AndAlso joins it to the CreatedOn >= fromDate test.
                var andExp = Expression.AndAlso(Expression.GreaterThanOrEqual(Expression.Property(arg, typeof(IDeploymentData).GetMethod("get_CreatedOn")), Expression.Constant(fromDate), false, typeof(DateTime).GetMethod("op_GreaterThanOrEqual")),
                    Expression.Call(Expression.Property(arg, typeof(IDeploymentData).GetMethod("get_DeploymentName")), typeof(string).GetMethod("Contains", new[] { typeof(string) }), new[] { Expression.Property(Expression.Constant(gridOptions), typeof(Query).GetMethod("get_Filter")) }));
                filterQuery = Expression.Lambda<Func<IDeploymentData, bool>>(andExp, new ParameterExpression[] { arg });
            }
            else
            {
                // Without filter text the result is the same predicate
                // GetDeploymentFilterExpression builds.
                ParameterExpression arg = Expression.Parameter(typeof(IDeploymentData), "p");
                var andExp = Expression.GreaterThanOrEqual(Expression.Property(arg, typeof(IDeploymentData).GetMethod("get_CreatedOn")), Expression.Constant(fromDate), false, typeof(DateTime).GetMethod("op_GreaterThanOrEqual"));
                filterQuery = Expression.Lambda<Func<IDeploymentData, bool>>(andExp, new ParameterExpression[] { arg });
            }
            return filterQuery;
        }

        private static string GetSortColumnMap(Query p)
        {
            // An allow-list whose values equal its keys, so only these nine names can reach the
            // sort string. Keys compare case-sensitively: "status" throws ApplicationException,
            // and a blank column becomes DeploymentName.
            Dictionary<string, string> fieldMap = new Dictionary<string, string>
            {
                { "DeploymentName", "DeploymentName" },
                { "Status", "Status" },
                { "CreatedOn", "CreatedOn" },
                { "DeploymentId", "DeploymentId" },
                { "OwnerId", "OwnerId" },
                { "OwnerEmailId", "OwnerEmailId" },
                { "ResourceType", "ResourceType" },
                { "ResourceName", "ResourceName" },
                { "AssignedAgentId", "AssignedAgentId" }
            };
            string sortProp = p.SortProperty;
            if (string.IsNullOrWhiteSpace(sortProp)) { sortProp = "DeploymentName"; }
            if (!fieldMap.ContainsKey(sortProp)) { throw new ApplicationException("Invalid column to sort: " + sortProp); }
            return fieldMap[sortProp];
        }

        public IEnumerable<OperationInfo> GetPendingDeploymentOperations(long deploymentId)
        {
            // Returns every operation of the deployment whatever its ExecutionStatus, ordered by
            // Order; GetPendingOperations is the variant limited to Created and Running.
            return _repository.GetOperations(p => p.DeploymentId == deploymentId).OrderBy(p => p.Order);
        }

        public IEnumerable<DeploymentInfo> GetRunningDeployments()
        {
            return GetDeploymentsByStatus(DeploymentStatus.Running);
        }

        private IEnumerable<DeploymentInfo> GetDeploymentsByStatus(DeploymentStatus status)
        {
            return _repository.GetDeployments(p => p.Status == status);
        }

        public IEnumerable<OperationInfo> GetPendingOperations(long deploymentId)
        {
            return _repository.GetOperations(p => p.DeploymentId == deploymentId && (p.ExecutionStatus == OperationExecutionStatus.Created || p.ExecutionStatus == OperationExecutionStatus.Running))
                .OrderBy(p => p.Order);
        }

        public IEnumerable<DeploymentInfo> GetActiveDeployments()
        {
            // A deployment counts as active while Created, Assigned or Running; any other status
            // is left out.
            return _repository.GetDeployments(p => p.Status == DeploymentStatus.Created ||
                p.Status == DeploymentStatus.Assigned || p.Status == DeploymentStatus.Running);
        }
    }
}
