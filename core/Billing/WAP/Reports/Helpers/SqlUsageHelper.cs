/*
 * Reads billing and WAP server data for reports. GetUsage counts the distinct virtual machines in
 * the billing context's monthly records, either for all subscriptions or only for a given set.
 * GetSqlDbDetails builds a connection string from the WAP server info stored in the billing
 * database, queries the SQL Server resource provider database with it, and pairs each database
 * with its subscription GUID. The nested classes are the row and result shapes for these queries.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Newtonsoft.Json;
using SubscriptionData = SelbeLix.WAP.Billing.Persistence.Sql.Data.SubscriptionData;

namespace SelbeLix.Billing.WAP.Reports.Helpers
{
    internal class SqlUsageHelper
    {
        /// <summary>
        /// Supplied by the caller; the helper neither creates nor disposes it.
        /// </summary>
        private readonly BillingDbContext db;

        public SqlUsageHelper(BillingDbContext billingDbContext)
        {
            db = billingDbContext;
        }

        private static VmName GetVmNames(string propertyJson)
        {
                try
                {
                    return JsonConvert.DeserializeObject<VmName>(propertyJson);
                }
                catch (System.Exception ex)
                {
                    var errorMessage = string.Format(
                        "Exception while validating quota for Service: '{0}'. \nException:\n{1}",
                        ex.Message);

                    var fullMessage = string.Format("{0}\nFull Exception:\n{1}", errorMessage, ex);

                    Log.WriteError("SelbeLix.WAP.Billing.Core", fullMessage);
                    throw new SelbeLix.WAP.Common.SelbeLixOpError(errorMessage);
                }
            }


        /// <summary>
        /// Returns the number of distinct VMName property values on VirtualMachine monthly records
        /// in the period, or 0 if anything fails.
        /// </summary>
        public int GetUsage(System.DateTime start, System.DateTime end,  bool isUser, List<string> allSubsOfUser)
        {
            var vmRawUsageData = new List<BillingMonthlyData>();
            try
            {

                if (!isUser)
                {
                    // Only records whose whole period lies inside start..end are taken; a record
                    // that starts before start or ends after end is left out.
                    vmRawUsageData = db.BillingMonthlyRecords.Where(s => s.StartTime >= start && s.EndTime <= end && s.ServiceType == "VirtualMachine").ToList();
                }
                else
                {
                    // allSubsOfUser is read only on this branch; Entity Framework turns Contains
                    // into an IN list over the given subscription IDs.
                    vmRawUsageData = db.BillingMonthlyRecords.Where(s => s.StartTime >= start && s.EndTime <= end && s.ServiceType == "VirtualMachine" && allSubsOfUser.Contains(s.SubscriptionId)).ToList();
                }
                // Records for the same VM in several months collapse to one name: names A, A and B
                // give a count of 2.
                var vms = vmRawUsageData.Select(s => s.Properties.FirstOrDefault(v => v.Key == "VMName").Value).Distinct();
                return vms.Count();
                }
                catch (System.Exception ex)
                {
                    var errorMessage = ex.Message;
                    // The first subscription in the list is used only to find an admin ID for the
                    // log message.
                    var subAdid = db.Subscriptions.FirstOrDefault(s => s.SubscriptionId == allSubsOfUser[0])?.AdminId;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error getting virtual machine details of user:{0}\n {1}", subAdid, errorMessage);
                    return 0;
                }
            }


        public List<ResultData> GetSqlDbDetails(System.DateTime end)
        {
            var dbDetails = new List<ResultData>();
            try
            {
                var connectionString = this.GetConnectionString("Microsoft.MgmtSvc.SQLServer");
                // Without WAP server info there is no connection string, so an empty list is
                // returned and nothing is queried.
                if (connectionString.IsNullOrEmpty())
                {
                    return dbDetails;
                }
                var wapdbcontext = new DbContext(connectionString);
                // @p0 is bound to end, so only databases created on or before that moment are
                // listed.
                var dataBaseDetails = wapdbcontext.Database.SqlQuery<DataBaseDetails>("Select * from SqlServer.Databases Where created <= @p0",end).ToList();
                var subscription = wapdbcontext.Database.SqlQuery<Subscription>("Select * from SqlServer.Subscriptions").ToList();
                // Databases carry the provider's integer subscription key; joining on
                // Subscriptions.Id swaps it for the subscription GUID, and the inner join drops
                // any database whose key matches no subscription.
                var data =
                    dataBaseDetails.Join(subscription, d => d.Subscription_Id, s => s.Id,
                        (d, s) => new {DbName = d.DatabaseName, SubId = s.SubscriptionId})
                        .ToList();
                foreach (var x in data)
                {
                    var singleResult = new ResultData()
                    {
                        DatabaseName = x.DbName,
                        SubscriptionId = x.SubId
                    };
                    dbDetails.Add(singleResult);
                }
            }
            catch (System.Exception ex)
            {
                // The failure is only captured here; the caller gets the list as it stands and no
                // error is raised.
                var exception = ex.Message;
            }
            return dbDetails;
        }

        /// <summary>
        /// wapDb becomes the initial catalog on the WAP server.
        /// </summary>
        private string GetConnectionString(string wapDb)
        {
            var server = this.db.GetWapServerInfo();
            if (server == null)
            {
                return string.Empty;
            }

            var connStr = new SqlConnectionStringBuilder
            {
                DataSource = server.WapServer,
                InitialCatalog = wapDb,
            };

            var useIntegratedSecurity = false;
            // TryParse yields false for null or for any text other than true or false, so such
            // values fall back to SQL login with the stored user name and password.
            bool.TryParse(server.IsIntegratedSecurity, out useIntegratedSecurity);

            if (!useIntegratedSecurity)
            {
                connStr.UserID = server.WapServerUserName;
                connStr.Password = server.WapServerPassword;
            }
            connStr.IntegratedSecurity = useIntegratedSecurity;
            return connStr.ConnectionString;
        }

        /// <summary>
        /// DataBaseDetails and Subscription receive SqlQuery columns by property name; ResultData
        /// is what GetSqlDbDetails returns.
        /// </summary>
        public class DataBaseDetails
        {
            public int Subscription_Id { get; set; }

            public string DatabaseName { get; set; }
        }

        public class Subscription
        {
            public int Id { get; set; }

            public System.Guid? SubscriptionId { get; set; }
        }

        public class ResultData
        {
            public string DatabaseName { get; set; }

            public System.Guid? SubscriptionId { get; set; }
        }

        public class RawVmUsageDetails
        {
            public string Properties { get; set; }

            public System.Guid? SubscriptionId { get; set; }
        }

        public class VmUsageDetails
        {
            public string VmName { get; set; }

            public string SubscriptionId { get; set; }
        }

        public class VmName
        {
            public string VMName { get; set; }
        }
    }
}
