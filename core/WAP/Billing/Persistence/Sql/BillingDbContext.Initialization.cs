/*
 * Extends the billing Entity Framework context with its table sets, a few query and update
 * helpers, column precision and relationship rules, and per-database initialization. The
 * constructors derive a DatabaseSetting from the connection string and set the command timeout.
 * That setting's key then picks the shared initialization record that the IsInit properties and
 * Initialize read. The add, update and delete helpers only stage changes in the change tracker, so
 * callers must save them. The usage-tracker timestamp update is the only method here that calls
 * SaveChanges. OnModelCreating runs when EF builds the model and fixes decimal precision,
 * row-version columns and cascade rules for the generated schema.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Configuration;
    using System.Data;
    using System.Data.Entity;
    using System.Linq;

    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Agent;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.Contracts.Repository;
    using SelbeLix.Csp.Persistence.Sql;
    using SelbeLix.Csp.Persistence.Sql.Data;

    using SelbeLix.Infra.Operations.Persistence.Sql;
    using SelbeLix.Payment.Persistence.Sql;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data;
    using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.ApiClient;

    // hard-to-mock types that are dependent on the db context are referred through 
    // interfaces. All other datatypes should be used as it is. Only then, Moq allows us to test
    // the operations that are done on DbSets etc.

    public partial class BillingDbContext
    {
        /// <summary>
        /// Guards the second check and the call into the shared initializer inside Initialize.
        /// </summary>
        private readonly object _initLock = new object();
        private string _shouldProrate = string.Empty;
        private decimal _MaxMonthlyUnitPriceAllowed = -1;
        private decimal _MaxHourlyUnitPriceAllowed = -1;

        #region AppSettings

        /// <summary>
        /// Reads the last upload attempt time from the UsageTracker group of app settings.
        /// </summary>
        public DateTime UsageTrackerLastUploadAttemptedTimestamp()
        {
            var timestampDefinition = GetAppSetting("UsageTracker", "UsageTrackerLastUploadAttemptedTime");

            DateTime timestamp;
            // A missing row and a value that does not parse with the invariant culture are handled
            // the same way and fall through to the default below.
            if (timestampDefinition != null && DateTime.TryParse(timestampDefinition.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out timestamp))
            {
                return timestamp;
            }

            // With no usable stored value the result is 360 days before now (UTC). Called at 1
            // July, it gives a time in early July of the previous year.
            return DateTime.UtcNow - TimeSpan.FromDays(360);
        }

        public void UpdateUsageTrackerLastUploadAttemptedTimestamp(DateTime timestamp)
        {
            var appSetting = GetAppSetting("UsageTracker", "UsageTrackerLastUploadAttemptedTime");

            // The first call creates the setting row, and later calls reuse it, so the group and
            // key pair ends up with a single stored value.
            if (appSetting == null)
            {
                var newAppSetting = new AppSettingData
                {
                    Group = "UsageTracker",
                    Key = "UsageTrackerLastUploadAttemptedTime",
                    UpdatedByUser = "System",
                    LastUpdatedTime = DateTime.UtcNow
                };
                // Add only marks the row as new. The SaveChanges below inserts it together with
                // the value.
                AppSettings.Add(newAppSetting);
                appSetting = newAppSetting;
            }

            // Written with the invariant culture so the value parses back the same way on any
            // machine; the parse above uses the invariant culture too.
            appSetting.Value = timestamp.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // SaveChanges commits every pending change tracked by this context, not only this
            // setting, so unrelated staged edits are saved here as well.
            SaveChanges();
        }

        #endregion

        #region Subscription Plan Addons

        public DbSet<SubscriptionAddOnReferenceData> SubscriptionAddOnReferences { get; set; }

        /// <summary>
        /// The filter is written against the interface. It is applied to the concrete set, so the
        /// result stays a deferred query that runs when it is enumerated.
        /// </summary>
        public IEnumerable<IPlanAddOnReference> GetPlanAddOnReference(System.Linq.Expressions.Expression<Func<IPlanAddOnReference, bool>> filter)
        {
            if (filter == null)
            {
                // A null filter returns the whole set, soft-deleted rows included.
                return SubscriptionAddOnReferences;
            }
            else
            {
                // The filter runs as part of the database query, so it must use only members EF
                // can translate to SQL.
                return SubscriptionAddOnReferences.Where(filter);
            }
        }

        /// <summary>
        /// Adds the subscription/addon reference object to the database.
        /// Required whenver a new tenant subscription is created with an optional add-on.
        /// </summary>
        /// <param name="subscriptionId">Subscription identifier.</param>
        /// <param name="planAndAddOnReference">Subscription and add-on reference object.</param>
        /// <returns>The added subscription/addon reference object.</returns>
        public IPlanAddOnReference AddPlanAddOnReference(string subscriptionId, Microsoft.WindowsAzure.Server.Management.PlanAddOnReference planAndAddOnReference, DateTime NotificationEventTimeCreated)
        {
            // The reference is built from the management-API object, and the subscription ID is
            // set afterwards.
            SubscriptionAddOnReferenceData addOnReference = new SubscriptionAddOnReferenceData(planAndAddOnReference) { SubscriptionID = subscriptionId };
            // The set returns the entity it was given, now in the Added state. The row is written
            // only when the caller saves.
            return SubscriptionAddOnReferences.Add(addOnReference);
        }

        /// <summary>
        /// Updates the subscription/addon reference object to the database.
        /// Required whenver a tenant subscription's add-on service tier is updated.
        /// </summary>
        /// <param name="subscriptionId">Subscription identifier.</param>
        /// <param name="planAndAddOnReference">Subscription and add-on reference object.</param>
        /// <returns>The updated or newly added subscription/addon reference object.</returns>
        public IPlanAddOnReference UpdatePlanAddOnReference(string subscriptionId, Microsoft.WindowsAzure.Server.Management.PlanAddOnReference planAndAddOnReference, DateTime NotificationEventTimeCreated)
        {
            // Soft-deleted rows are skipped, and if more than one live row exists for the
            // subscription the first one found is updated, although delete matches on add-on and
            // instance too.
            var existingPlanAddOnObject = this.SubscriptionAddOnReferences.FirstOrDefault(i => i.SubscriptionID == subscriptionId && i.IsDeleted != true);

            // With no live row, the update becomes an insert through the add path.
            if (existingPlanAddOnObject == null)
            {
                return this.AddPlanAddOnReference(subscriptionId, planAndAddOnReference, NotificationEventTimeCreated);
            }

            // The mapped values are tracked as modifications to the existing entity and are stored
            // when the caller saves.
            DataMapper.Map(planAndAddOnReference, existingPlanAddOnObject);
            return existingPlanAddOnObject;
        }

        public void DeletePlanAddOnReference(String subscriptionId,String addOnId,String addOnInstanceId , DateTime NotificationEventTimeCreated)
        {
            // Matches on subscription, add-on and instance without checking IsDeleted, so an
            // already soft-deleted row also matches. SingleOrDefault throws if more than one row
            // matches.
            var existingPlanAddOn = this.SubscriptionAddOnReferences.SingleOrDefault(i => i.SubscriptionID == subscriptionId && i.AddOnId== addOnId && i.AddOnInstanceId==addOnInstanceId );

            if (existingPlanAddOn != null)
            {
                // The row is soft-deleted, not removed: it stays in the table, and the update path
                // skips it from then on. Nothing happens when no row matches.
                existingPlanAddOn.IsDeleted = true;
                existingPlanAddOn.DeletedTime = NotificationEventTimeCreated;
            }
        }
     

        #endregion

        #region Billing subscription
        /// <summary>
        /// Gets or sets all the billing subscription objects.
        /// </summary>
        public DbSet<BillingSubscriptionData> BillingSubscriptions { get; set; }
        #endregion

        #region BillingInvoice

        public virtual DbSet<BillingInvoiceData> BillingInvoices { get; set; }

        public virtual DbSet<BillingInvoiceSendData> BillingInvoiceSendInfos { get; set; }

        public virtual DbSet<BillingInvoiceLineItemData> InvoiceLineItems { get; set; }

        /// <summary>
        /// Returns one entry per calendar month, newest first. The list is empty when either date
        /// is null or the last date is earlier than the first.
        /// </summary>
        public static List<DateTime> GetMonthsInBetweenInclusive(DateTime? earliestDate, DateTime? lastDate)
        {
            var results = new List<DateTime>();

            if (earliestDate.HasValue && lastDate.HasValue)
            {
                var earliestMonth = earliestDate.Value.GetDateTimeAtThisMonth();
                var latestMonth = lastDate.Value.GetDateTimeAtThisMonth();

                // The loop steps back one month at a time from the later month to the earlier one.
                // For example, if the dates normalize to 1 March and 1 January, the result is
                // March, February, January.
                for (var currentMonth = latestMonth; currentMonth >= earliestMonth; currentMonth = currentMonth.AddMonths(-1))
                {
                    results.Add(currentMonth);
                }
            }

            return results;
        }

        public bool IsFailedToSendInvoiceToWHMCS()
        {
            DateTime currentmonth = DateTime.UtcNow;
            // True when any send record created in the current UTC calendar month has the Conflict
            // status. Records from earlier months are ignored even if they are unresolved.
            return this.BillingInvoiceSendInfos.Any(i => i.InvoiceSendCreatedTime.Month == currentmonth.Month
                                                         && i.InvoiceSendCreatedTime.Year == currentmonth.Year
                                                         && i.SendStatus == InvoiceSendStatusEnum.Conflict);
        }

        public DateTime GetLastFailedInvoiceProcessTime()
        {
            DateTime currentmonth = DateTime.UtcNow;
            // Uses the same current-month Conflict filter as the check above, so that check tells
            // callers whether a matching row exists here.
            var entity = this.BillingInvoiceSendInfos.FirstOrDefault(i => i.InvoiceSendCreatedTime.Month == currentmonth.Month
                                                                                               && i.InvoiceSendCreatedTime.Year == currentmonth.Year
                                                                                               && i.SendStatus == InvoiceSendStatusEnum.Conflict);

            return entity.InvoiceSendCreatedTime;
        }

        public bool IsInvoiceGeneratedForSubscription(string subscriptionId, DateTime invoiceStartTime, DateTime invoiceEndTime)
        {
            // Start and end times must match exactly. An invoice for 1 May to 31 May does not
            // match a request for 1 May to 1 June.
            var billingInvoice = this.BillingInvoices.FirstOrDefault(i => i.SubscriptionId == subscriptionId
                                                                          && i.InvoiceStartTime == invoiceStartTime
                                                                          && i.InvoiceEndTime == invoiceEndTime);
            var isInvoiceGeneratedForSubscription = billingInvoice != null;

            return isInvoiceGeneratedForSubscription;
        }

        #endregion

        #region BillingEvents

        public DbSet<BillingEventData> BillingEvents { get; set; }

        /// <summary>
        /// Gets or sets a collection of data about deployment triggers.
        /// </summary>
        public DbSet<DeploymentTriggerData> DeploymentTriggers { get; set; }

        #endregion

        #region IsInit

        public bool IsInitCalled
        {
            // Each of these properties looks up the initialization record again by database key.
            // All contexts built for the same database share one answer.
            get { return GetInitDetails().IsInitCalled; }
        }

        public bool IsFullyInitialized
        {
            get { return GetInitDetails().IsFullyInitialized; }
        }

        public bool DoesDBRequireUpgrade
        {
            get { return GetInitDetails().DoesDBRequireUpgrade; }
        }

        public string InitializationErrorMessage
        {
            get { return GetInitDetails().InitializationErrorMessage; }
        }

        /// <summary>
        /// Set by the connection-string constructor from the parsed connection string. Its key
        /// selects the shared initialization record.
        /// </summary>
        public DatabaseSetting DbSetting { get; set; }

        #endregion

        /// <summary>
        /// Uses the connection string or name "DefaultConnection" from configuration.
        /// </summary>
        public BillingDbContext()
            : this("DefaultConnection")
        {
        }

        public BillingDbContext(string connectionString) : base(connectionString)
        {
            try
            {
                //IMPORTANT: Make it a separate step from Initialize to catch errors gracefully, and not interrupt the
                // call to Initialize which can happen from different sources.
                Database.SetInitializer(new CreateDatabaseIfNotExists<BillingDbContext>());
            }
            catch (Exception ex)
            {
                // The error is only logged, so the context is still created and the rest of the
                // constructor runs.
                Log.WriteError(LogSourceName, "Error configuring DB with latest settings. Error: {0}", ex);
            }

            // DbSetting is read back from the connection the base context opened. GetDbKey and the
            // IsInit properties depend on it.
            DbSetting = PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(Database.Connection.ConnectionString);

            SetTimeout();
        }

        /// <summary>
        /// The chained constructor already sets DbSetting from the built connection string and
        /// applies the timeout, so DbSetting holds the parsed setting, not the passed object.
        /// </summary>
        public BillingDbContext(DatabaseSetting dbSetting) : this(dbSetting.CreateConnectionString())
        {
            SetTimeout();
        }

        private void SetTimeout()
        {
            if (Database != null)
            {
                // The default is 300 seconds when the DbCommandTimeoutSeconds app setting is
                // missing or not an integer. "600" gives 600, and "abc" keeps 300.
                int timeout = 300;
                string customTimeout = System.Configuration.ConfigurationManager.AppSettings["DbCommandTimeoutSeconds"];

                int parsedTimeout;
                if (!string.IsNullOrEmpty(customTimeout) && int.TryParse(customTimeout, out parsedTimeout))
                {
                    timeout = parsedTimeout;
                }
                

                // The timeout applies to every command this context instance issues.
                Database.CommandTimeout = timeout;
            }
        }

        public string GetDbKey()
        {
            return DbSetting.GetDbKey();
        }

        private DbContextInitializer GetInitDetails()
        {
            // Contexts whose settings give the same key share one initializer, so initialization
            // is tracked per database, not per instance.
            return initDetailsCollection.Get(GetDbKey());
        }

        /// <summary>
        /// Define necessary constraints to be applied to the database being generated
        /// </summary>
        /// <param name="modelBuilder">DbModelBuilder to build the constraints</param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The settings below affect the database only when EF generates or migrates the
            // schema.
            base.OnModelCreating(modelBuilder);
#region hourly, daily, monthly, summary

            //Limit the precision of monetary items to 10 digits, to avoid rounding percentage
            modelBuilder.Entity<MeteredResourcePricingData>().Property(x => x.MonthlyUnitPrice).HasPrecision(19, 10);
            modelBuilder.Entity<MeteredResourcePricingData>().Property(x => x.MinimumMonthlyFee).HasPrecision(19, 10);

            // hourly data
            modelBuilder.Entity<BillingHourlyData>().Property(x => x.Cost).HasPrecision(19, 10);

            // daily data
            modelBuilder.Entity<BillingDailyData>().Property(x => x.Cost).HasPrecision(19, 10);
            
            // monthly data
            modelBuilder.Entity<BillingMonthlyData>().Property(x => x.Cost).HasPrecision(22, 10);
            // Monthly and summary totals use precision 22 and scale 10, which allows 12 integer
            // digits. The daily and hourly rows above use 19 and 10, which allow 9.
            modelBuilder.Entity<BillingMonthlyResourceSummaryData>().Property(x => x.Cost).HasPrecision(22, 10);
            modelBuilder.Entity<BillingMonthlyRunningSummaryData>().Property(x => x.Cost).HasPrecision(22, 10);

            // hourly data
            modelBuilder.Entity<BillingHourlyData>().Property(x => x.BillableCost).HasPrecision(19, 10);

            // daily data
            modelBuilder.Entity<BillingDailyData>().Property(x => x.BillableCost).HasPrecision(19, 10);
            
            // monthly data
            modelBuilder.Entity<BillingMonthlyData>().Property(x => x.BillableCost).HasPrecision(22, 10);
            modelBuilder.Entity<BillingMonthlyResourceSummaryData>().Property(x => x.BillableCost).HasPrecision(22, 10);
            modelBuilder.Entity<BillingMonthlyRunningSummaryData>().Property(x => x.BillableCost).HasPrecision(22, 10);

            // monthly data
            modelBuilder.Entity<BillingMonthlyData>().Property(x => x.UsageCost).HasPrecision(22, 10);
            modelBuilder.Entity<BillingMonthlyResourceSummaryData>().Property(x => x.UsageCost).HasPrecision(22, 10);
            modelBuilder.Entity<BillingMonthlyRunningSummaryData>().Property(x => x.UsageCost).HasPrecision(22, 10);
#endregion

            modelBuilder.Entity<SubscriptionMinimumMonthlyFeeData>().Property(x => x.MinimumMonthlyFee).HasPrecision(22, 10);            
            modelBuilder.Entity<SubscriptionMinimumMonthlyFeeData>().Property(x => x.BillableMinimumMonthlyFee).HasPrecision(22, 10);
            
            modelBuilder.Entity<Data.DashboardDailyCostSummary>().Property(x => x.CostPerDay).HasPrecision(22, 10);

            #region Purchase Bill and Bill line Items
            // Purchase bills Line items
            modelBuilder.Entity<BillingInvoiceLineItemData>().Property(x => x.Amount).HasPrecision(22, 10);
            modelBuilder.Entity<BillingInvoiceLineItemData>().Property(x => x.UnitPrice).HasPrecision(22, 10);
            modelBuilder.Entity<BillingInvoiceLineItemData>().Property(x => x.Quantity).HasPrecision(22, 10);
            modelBuilder.Entity<BillingUserInvoiceLineItemData>().Property(x => x.Amount).HasPrecision(22, 10);
            modelBuilder.Entity<BillingUserInvoiceLineItemData>().Property(x => x.UnitPrice).HasPrecision(22, 10);
            modelBuilder.Entity<BillingUserInvoiceLineItemData>().Property(x => x.Quantity).HasPrecision(22, 10);
            // Purchase bills
            modelBuilder.Entity<BillingInvoiceData>().Property(x => x.PreviousBalance).HasPrecision(22, 10);
            modelBuilder.Entity<BillingInvoiceData>().Property(x => x.LatePaymentFee).HasPrecision(22, 10);
            modelBuilder.Entity<BillingUserInvoiceData>().Property(x => x.PreviousBalance).HasPrecision(22, 10);
            modelBuilder.Entity<BillingUserInvoiceData>().Property(x => x.LatePaymentFee).HasPrecision(22, 10);
            #endregion
            
            //////Customer Invoice Send information            
            modelBuilder.Entity<BillingInvoiceSendData>()
                    .HasRequired<BillingInvoiceData>(x => x.Invoice);

            // Row-version columns make EF check concurrency on update. A save fails if another
            // writer changed the row after it was loaded.
            modelBuilder.Entity<UsageRecordData>().Property(s => s.RowVersion).IsRowVersion();
            modelBuilder.Entity<BillingMonthlyRunningSummaryData>().Property(s => s.RowVersion).IsRowVersion();
            modelBuilder.Entity<SubscriptionData>().Property(s => s.RowVersion).IsRowVersion();


            // Both country links are set not to cascade on delete. Deleting a country referenced
            // by a profile then fails instead of removing the profile, and SQL Server does not end
            // up with two cascade paths to one table.
            modelBuilder.Entity<TenantBasicProfileData>()
                .HasRequired(s => s.BillingCountry)
                .WithMany()
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<TenantBasicProfileData>()
                .HasOptional(s => s.ShippingCountry)
                .WithMany()
                .WillCascadeOnDelete(false);

            
            // Same row-version concurrency check as above, for the license purchase log.
            modelBuilder.Entity<Csp.Persistence.Sql.Data.LicensePurchaseLogData>().Property(s => s.RowVersion).IsRowVersion();


            #region customcredits
            // Credit amounts use precision 19 and scale 10, like the daily and hourly cost rows.
            modelBuilder.Entity<ResourceCreditDefinitionData>().Property(x => x.Credit).HasPrecision(19, 10);
            modelBuilder.Entity<ResourceCreditAllocationData>().Property(x => x.RemainingCredit).HasPrecision(19, 10);
            modelBuilder.Entity<ResourceCreditAllocationData>().Property(x => x.AppliedCredit).HasPrecision(19, 10);
            #endregion

            #region Daily Cost Report
            // Daily tenant cost report amounts use precision 19 and scale 10.
            modelBuilder.Entity<Data.Usage.DailyTenantCostReportData>().Property(x => x.ActualTotalCost).HasPrecision(19, 10);
            modelBuilder.Entity<Data.Usage.DailyTenantCostReportData>().Property(x => x.TotalCredits).HasPrecision(19, 10);
            modelBuilder.Entity<Data.Usage.DailyTenantCostReportData>().Property(x => x.TaxAmount).HasPrecision(19, 10);
            modelBuilder.Entity<Data.Usage.DailyTenantCostReportData>().Property(x => x.UserCredits).HasPrecision(19, 10);
            modelBuilder.Entity<Data.Usage.DailyTenantCostReportData>().Property(x => x.BillableCost).HasPrecision(19, 10);
            #endregion
        }

        /// <summary>
        /// Single point of initialization per db
        /// </summary>
        /// <param name="isAutoMigrate">Whether to auto apply any EF model changes</param>
        /// <param name="isSeedData">Whether to seed initial data</param>
        /// <returns>If the db was initialized successfully. Even if it had been initialized
        /// earlier, it'll return true.</returns>
        public bool Initialize(bool isAutoMigrate, bool isSeedData)
        {
            var initDetails = GetInitDetails();

            // The fast path skips the lock once the shared record reports full initialization.
            if (initDetails.IsFullyInitialized)
            {
                return true;
            }

            // The flag is checked again under the lock, so a caller that waited while another
            // finished initializing returns true without running it a second time.
            lock (_initLock)
            {
                if (initDetails.IsFullyInitialized)
                {
                    return true;
                }

                // Returns the shared initializer's own result. A false result leaves
                // IsFullyInitialized unset, so the next call tries again.
                return initDetails.Initialize(this, isAutoMigrate, isSeedData);
            }
        }
        /// <summary>
        /// Api used to call BeginTransaction on DB used to perform Atomic operation
        /// </summary>
        /// <returns>DbCotextTransaction thats started</returns>
        public DbContextTransaction BeginTransaction()
        {
            // The caller owns the returned transaction and must commit or roll it back and dispose
            // it.
            return this.Database.BeginTransaction();
        }
    }
}
