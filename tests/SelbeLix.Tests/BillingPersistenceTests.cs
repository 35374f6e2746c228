/*
 * Exercises the billing persistence layer against a real database that a class fixture creates,
 * migrates and seeds once. The tests cover pricing profiles, usage and summary records, credits
 * and invoices, customer and payment profiles, minimum monthly fees and the operations repository.
 * Each test writes through one context, saves, and reads back through a fresh context, so the
 * asserts see persisted rows rather than what the first context still tracks. All tests share the
 * one database, so each uses its own subscription ids and profile names to keep its rows apart
 * from the others'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Csp.Common.Models;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using Xunit;

namespace SelbeLix.Tests
{
    // Billing persistence (core/WAP/Billing/Persistence, core/Csp/Persistence, core/Payment/Persistence) on PostgreSQL, through BillingDbContext's own Initialize path and repository methods.
    public class BillingPersistenceTests : IClassFixture<BillingPersistenceTests.MigratedDatabase>
    {
        /// <summary>
        /// Passed both to the fixture that creates the database and into the connection string, so
        /// the fixture and the tests reach the same database.
        /// </summary>
        private const string DbName = "selbelix_test_billing";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        // An empty database, migrated and seeded once by BillingDbContext.Initialize as the billing tool's Migrate command does.
        public class MigratedDatabase
        {
            /// <summary>
            /// Set by the fixture. Tests that assert it pass Error as the failure message, so a
            /// setup failure reports its own cause instead of a later, unrelated error.
            /// </summary>
            public readonly bool Initialized;
            public readonly string Error;

            public MigratedDatabase()
            {
                // The fixture keeps both the result and the error text instead of asserting here,
                // so a failed setup still yields a fixture and the cause surfaces in the tests'
                // asserts.
                Initialized = BillingTestDatabase.Create(DbName, out Error);
            }
        }

        private readonly MigratedDatabase _database;

        /// <summary>
        /// xUnit injects the one shared fixture instance, so the database is created only once for
        /// all tests in this class.
        /// </summary>
        public BillingPersistenceTests(MigratedDatabase database) { _database = database; }

        /// <summary>
        /// A new context on each call: tests dispose the writing context and open another for
        /// reads, so nothing cached from the write can satisfy an assert.
        /// </summary>
        private static BillingDbContext Db() => new BillingDbContext(ConnectionString);

        /// <summary>
        /// Minimal profile with the required currency and region fields; only the name differs
        /// between callers.
        /// </summary>
        private static PricingProfileData Profile(string name) =>
            new PricingProfileData { ProfileName = name, ISOCurrencySymbol = "USD", CurrencySymbol = "$", Region = "default" };

        [Fact]
        public void EmptyDatabase_IsMigratedAndSeeded_ThroughInitialize()
        {
            Assert.True(_database.Initialized, _database.Error);
            using (var db = Db())
            {
                // The migrated schema must report the context's own version, and the seed must
                // have produced the default profile and settings groups. Later tests look up that
                // default profile by name.
                Assert.Equal(BillingDbContext.DatabaseVersion, db.GetCurrentConfiguredDBVersion());
                Assert.Contains(db.ListPricingProfileData(), p => p.ProfileName == "default");
                Assert.NotEmpty(db.GetAppSettingsGroups());
            }
        }

        [Fact]
        public void PricingProfiles_MeteredPrices_BaseProfileHierarchy_AndPlanSubscriptions()
        {
            int silver, gold;
            using (var db = Db())
            {
                // The cast entities are kept so their ids can be read after SaveChanges, which is
                // when the inserted rows get their ids.
                var s = (PricingProfileData)db.Add(Profile("silver"));
                var g = (PricingProfileData)db.Add(Profile("gold"));
                db.SaveChanges();
                silver = s.Id; gold = g.Id;
                var cpu = new MeteredResourcePriceJson
                {
                    ProviderName = "systemcenter", ServiceType = "VirtualMachine", MeteredResourceName = "CPU", MeteredResourceDisplayName = "CPU hours",
                    MonthlyUnitPrice = 12.5m, Region = "default", UnitMultiplier = 1, UnitMultiplierFormula = "1",
                    EffectiveStartDate = new DateTime(2026, 1, 1), EffectiveEndDate = new DateTime(9999, 12, 31)
                };
                // Import returns how many prices it added. The first call adds the one CPU price;
                // once that is saved, importing the same price again adds 0, so a re-import does
                // not duplicate a resource already priced for the profile.
                Assert.Equal(1, db.ImportMeteredResources(gold, new List<MeteredResourcePriceJson> { cpu }));
                db.SaveChanges();
                Assert.Equal(0, db.ImportMeteredResources(gold, new List<MeteredResourcePriceJson> { cpu }));
                // Makes gold build on silver; the base-profile and eligibility asserts in the
                // second context depend on this link.
                db.SetBaseProfile(new BasePricingProfileMappingDataIn { ProfileId = gold, BaseProfileId = silver });
                db.Add(new SubscriptionData { SubscriptionId = "sub-gold", PlanName = "Gold plan", AdminId = "ada@example.test", PricingProfileId = gold });
                db.SaveChanges();
                // Adding through the licensed path is refused: no licence is activated.
                Assert.ThrowsAny<Exception>(() => db.AddPricingProfile(Profile("bronze")));
            }
            // Fresh context, so the reads below come from stored rows.
            using (var db = Db())
            {
                Assert.Equal("gold", db.GetPricingProfileBySubscriptionId("sub-gold").ProfileName);
                // Only sub-gold was given the gold profile, so the count is 1.
                Assert.Equal(1, db.GetNumberOfSubscriptionsAssociatedWithPricingProfile(gold));
                var price = Assert.Single(db.ListMeteredPricingData(gold));
                Assert.Equal(12.5m, price.MonthlyUnitPrice);
                Assert.Equal("systemcenter", Assert.Single(db.GetPricingProfileProviderNames(gold)));
                // GetBaseProfilesForId returns the profiles gold is built on, so silver is its
                // single base.
                Assert.Equal("silver", Assert.Single(db.GetBaseProfilesForId(gold)).BaseProfileName);
                // A profile can't be based on itself or on a profile built on it.
                var eligibleForSilver = db.GetEligibleBaseProfileIdsForId(silver);
                Assert.DoesNotContain(silver, eligibleForSilver);
                Assert.DoesNotContain(gold, eligibleForSilver);
                // The seeded default profile has no link to silver, so it stays eligible: the list
                // drops only silver itself and gold, which is built on it.
                Assert.Contains(db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id, eligibleForSilver);
            }
        }

        [Fact]
        public void UsageRecords_HourlyAndDailyRecords_AndResourceSummaries()
        {
            // UTC start of an hour. The two hourly records below cover t0 to t0+1h and t0+1h to
            // t0+2h, and the daily record covers the day from t0.
            var t0 = new DateTime(2026, 11, 2, 0, 0, 0, DateTimeKind.Utc);
            // The same map serves as properties and resources of every record; reading back the
            // raw record's resources checks that the map round-trips.
            var cpu = new Dictionary<string, string> { { "CPU", "2" } };
            using (var db = Db())
            {
                // Uses the seeded default profile, so this test does not depend on profiles that
                // other tests create.
                var profileId = db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id;
                db.Add(new SubscriptionData { SubscriptionId = "sub-usage", PlanName = "Usage plan", AdminId = "bob@example.test", PricingProfileId = profileId });
                db.Add(new UsageRecordData
                {
                    EventId = 7, SubscriptionId = "sub-usage", ProviderName = "systemcenter", ServiceType = "VirtualMachine", ResourceId = "vm-1",
                    Properties = cpu, Resources = cpu, StartTime = t0, EndTime = t0.AddHours(1), CreatedTime = t0
                });
                // Two hourly records of 2 units and 1.5 cost each add up to the daily record's
                // Count 2, Units 4 and Cost 3.
                for (int h = 0; h < 2; h++)
                    db.AddBillingHourlyRecord(new BillingHourlyData("sub-usage", "systemcenter", "VirtualMachine", "vm-1", "CPU", t0.AddHours(h), t0.AddHours(h + 1))
                    { Count = 1, Units = 2, Cost = 1.5m, BillableUnits = 2, BillableCost = 1.5m, Properties = cpu });
                db.AddBillingDailyRecord(new BillingDailyData("sub-usage", "systemcenter", "VirtualMachine", "vm-1", "CPU", t0, t0.AddDays(1))
                { Count = 2, Units = 4, Cost = 3m, BillableUnits = 4, BillableCost = 3m, Properties = cpu });
                db.AddBillingMonthlyResourceSummary(new BillingMonthlyResourceSummaryData
                {
                    SubscriptionId = "sub-usage", ProviderName = "systemcenter", ServiceType = "VirtualMachine", MeteredResourceName = "CPU",
                    Units = 4, Cost = 3m, BillableUnits = 4, BillableCost = 3m, StartTime = new DateTime(2026, 11, 1), EndTime = new DateTime(2026, 12, 1)
                });
                db.SaveChanges();
            }
            using (var db = Db())
            {
                // Only unprocessed raw records match the filter. The new record is unprocessed, so
                // exactly one comes back, with its resource map intact.
                var raw = Assert.Single(db.GetRawUsageRecords(r => r.SubscriptionId == "sub-usage" && !r.IsProcessed).ToList());
                Assert.Equal("2", raw.Resources["CPU"]);
                // Ordering by start time descending and taking one must return the later hour,
                // starting at t0 + 1h, so the order is applied before the take.
                var hours = db.GetBillingHourlyRecords(r => r.SubscriptionId == "sub-usage", q => q.OrderByDescending(r => r.StartTime), take: 1).ToList();
                Assert.Equal(t0.AddHours(1), Assert.Single(hours).StartTime);
                Assert.True(db.IsAnyBillingHourlyRecords(r => r.SubscriptionId == "sub-usage" && r.BillableCost == 1.5m));
                // The daily summary for the day from t0 carries the subscription's plan name and
                // admin id alongside the daily record's billable cost of 3.
                var day = Assert.Single(db.GetBillingResourceDailySummary("sub-usage", t0, t0.AddDays(1)));
                Assert.Equal(3m, day.BillableCost);
                Assert.Equal("Usage plan", day.PlanName);
                Assert.Equal("bob@example.test", day.AdminId);
                // Filtered by subscription and month start, the single summary row comes back with
                // its BillableUnits of 4.
                Assert.Equal(4, Assert.Single(db.GetBillingMonthlyResourceSummary(m => m.SubscriptionId == "sub-usage" && m.StartTime == new DateTime(2026, 11, 1))).BillableUnits);
            }
        }

        [Fact]
        public void UserAndSubscriptionCredits_Invoices_AndLineItems()
        {
            // Start and end bound the invoiced period; the following month is used below to check
            // that the invoice check matches the period.
            var start = new DateTime(2026, 10, 1);
            var end = new DateTime(2026, 11, 1);
            using (var db = Db())
            {
                // Saved between the two credits, so the second add finds the first balance already
                // stored. The asserts expect 50 + 25 = 75 in one USD balance, with two log
                // entries.
                db.AddUserCredit("carol@example.test", "USD", 50m, false, "Admin");
                db.SaveChanges();
                db.AddUserCredit("carol@example.test", "USD", 25m, false, "Agent");
                db.SaveChanges();
                db.Add(new SubscriptionData { SubscriptionId = "sub-inv", PlanName = "Invoice plan", AdminId = "carol@example.test" });
                // Only the type and the amount are given; the read-back expects an expiry date to
                // have been filled in by the add.
                db.AddExclusiveSubscriptionCredits(new ExclusiveSubscriptionCreditsIn { SubscriptionId = "sub-inv", PromotionType = PromotionTypeEnum.MonthlyFixedFee, Credits = 10m });
                // The invoice and its line items are added in one call; the line amounts 3 and 20
                // make the 23 summed later.
                db.AddInvoiceLineItems(new BillingInvoiceData
                {
                    SubscriptionId = "sub-inv", AccountUserId = "carol@example.test", InvoiceStartTime = start, InvoiceEndTime = end,
                    InvoiceCreatedTime = end, ISOCurrencySymbol = "USD", CurrencySymbol = "$",
                    LineItems = new List<BillingInvoiceLineItemData>
                    {
                        new BillingInvoiceLineItemData { Description = "CPU hours", Quantity = 4, UnitPrice = 0.75m, Amount = 3m },
                        new BillingInvoiceLineItemData { Description = "Monthly fee", Quantity = 1, UnitPrice = 20m, Amount = 20m },
                    }
                });
                db.SaveChanges();
            }
            using (var db = Db())
            {
                // A second credit adds to the balance in its currency; each one is logged.
                Assert.Equal(75m, db.GetUserCredits(c => c.UserId == "carol@example.test" && c.ISOCurrencySymbol == "USD").Single().CreditBalance);
                Assert.Equal(2, db.GetUserCreditsLog(l => l.UserId == "carol@example.test").Count());
                var credit = Assert.Single(db.GetExclusiveSubscriptionCredits("sub-inv"));
                Assert.Equal(10m, credit.Credits);
                Assert.NotNull(credit.ExpiryDate);

                // True only for the exact period that was invoiced; the next month's period has no
                // invoice.
                Assert.True(db.IsInvoiceGeneratedForSubscription("sub-inv", start, end));
                Assert.False(db.IsInvoiceGeneratedForSubscription("sub-inv", end, end.AddMonths(1)));
                // The repository is built over this context, so the state change from
                // ApproveInvoice is committed by db.SaveChanges.
                var invoices = new BillingInvoicesRepository(db);
                var invoiceId = invoices.GetBillingInvoices(i => i.SubscriptionId == "sub-inv").Single().Id;
                invoices.ApproveInvoice(invoiceId);
                db.SaveChanges();
                var invoice = invoices.GetBillingInvoice(invoiceId);
                // Approving moves the invoice to Validated. The re-read also brings back both line
                // items: 3 + 20 = 23.
                Assert.Equal(InvoiceProcessingStatusEnum.Validated, invoice.ProcessingStatus);
                Assert.Equal(23m, invoice.InvoiceLineItems.Sum(l => l.Amount));
            }
        }

        [Fact]
        public void CspCustomerProfilesAndSubscriptions_AndPaymentProfilesAndTransactions()
        {
            // One timestamp for all audit fields in this test.
            var now = DateTime.UtcNow;
            long profileId;
            using (var db = Db())
            {
                // The customer profile is stored for subscription sub-csp in the Pending signup
                // state; the approval below changes that state.
                db.AddCspCustomerProfile(new CspCustomerOut
                {
                    Id = "cust-1",
                    CompanyProfile = new CspCompanyProfileOut { Domain = "contoso.example.test", TenantId = "tenant-1" },
                    BillingProfile = new CspBillingProfileOut { FirstName = "Dan", LastName = "Lee", Email = "dan@example.test", DefaultAddress = new CspAddressOut { City = "Oslo" } }
                }, "sub-csp", "dan@example.test", "Pending", TenantSignupStateEnum.Pending);
                db.AddCspCustomerSubscriptions(new CspCustomerSubscriptionsIn { CustomerId = "cust-1", OfferSubscriptionId = "offer-sub-1", FriendlyName = "Office", Quantity = 3, Status = "Active" });
                db.SaveChanges();
                // Read back later as QuickVerificationApproved, so approving moves the Pending
                // profile into that state.
                db.ApproveCustomerProfile("sub-csp", "cust-1", "Approved");

                // The gateway and the card are saved before the tenant profile is built, because
                // that profile needs their generated ids.
                var gateway = (PaymentGatewayConnectionData)db.AddPaymentGatewayConnection(new PaymentGatewayConnectionData
                {
                    Name = "cybersource", PaymentGatewayImplTypeName = "SelbeLix.Payment.CyberSource", PaymentGatewayAssemblyPath = "SelbeLix.Core.dll",
                    CreatedBy = "admin", Created = now, LastUpdatedBy = "admin", LastUpdated = now
                });
                var card = (CreditCardPaymentMethodData)db.AddCreditCardPaymentMethod(new CreditCardPaymentMethodData
                {
                    AccountNumberMask = "xxxx1111", CardType = "001", CardTypeString = "Visa", ExpiryDate = "12-2030",
                    CreatedBy = "dan@example.test", Created = now, LastUpdatedBy = "dan@example.test", LastUpdated = now
                });
                db.SaveChanges();
                // Keyed by basic profile id 42, which the read-back uses to find it. The gateway's
                // implementation type and assembly path are copied onto the profile.
                var profile = (TenantPaymentProfileData)db.AddTenantPaymentProfile(new TenantPaymentProfileData
                {
                    TenantBasicProfileId = 42, PaymentGatewayConnectionId = gateway.Id, PaymentMethodId = card.Id, CurrencyCode = "USD", IsDefault = true,
                    PaymentGatewayUserProfileIdentifier = "gw-profile-1", PaymentGatewayImplTypeName = gateway.PaymentGatewayImplTypeName,
                    PaymentGatewayAssemblyPath = gateway.PaymentGatewayAssemblyPath, CreatedBy = "dan@example.test", Created = now, LastUpdatedBy = "dan@example.test", LastUpdated = now
                });
                db.SaveChanges();
                profileId = profile.Id;
                // The transaction is tied to the saved tenant profile through its id, which is how
                // the read-back filters it.
                db.AddPaymentTransaction(new PaymentTransactionData
                {
                    CommunicationType = PaymentCommunicationType.Request, TenantPaymentProfileId = profileId, TransactionType = "sale", GatewayTransactionType = "authorization",
                    ReferenceNumber = "INV-1", TransactionUniqueId = Guid.NewGuid(), Amount = 23m, Payload = "{}",
                    CreatedBy = "agent", Created = now, LastUpdatedBy = "agent", LastUpdated = now, CreatedBySource = "BillingAgent"
                });
                db.SaveChanges();
            }
            using (var db = Db())
            {
                var customer = db.GetCustomerProfileDataForCustomer("cust-1");
                Assert.Equal("contoso.example.test", customer.Domain);
                Assert.Equal(TenantSignupStateEnum.QuickVerificationApproved, customer.SignupState);
                // A different user's email under the same subscription still returns true, so here
                // the subscription alone is enough for a match.
                Assert.True(db.HasCustomerProfile("sub-csp", "someone-else@example.test"));
                Assert.Equal(3, Assert.Single(db.GetCspCustomerSubscriptions("cust-1")).Quantity);

                Assert.Equal("SelbeLix.Payment.CyberSource", db.GetPaymentGatewayConnectionByName("cybersource").PaymentGatewayImplTypeName);
                var profile = db.GetTenantPaymentProfileByBasicProfileId(42);
                Assert.Equal(profileId, profile.Id);
                Assert.Equal(23m, Assert.Single(db.GetPaymentTransactions().Where(t => t.TenantPaymentProfileId == profileId)).Amount);
            }
        }

        /// <summary>
        /// One fee row per month. The period runs from the month's first day to its last, every
        /// timestamp is set to the month start, and the processed flag is taken from the caller.
        /// </summary>
        private static SubscriptionMinimumMonthlyFeeData MonthlyFee(string subscriptionId, int profileId, DateTime month, bool processed) =>
            new SubscriptionMinimumMonthlyFeeData
            {
                SubscriptionId = subscriptionId, AdminId = "erin@example.test", PricingProfileId = profileId, MinimumMonthlyFee = 30m, BillableMinimumMonthlyFee = 30m,
                IsProcessed = processed, StartTime = month, EndTime = month.AddMonths(1).AddDays(-1), CreatedTime = month, UpdatedTime = month,
                SubscriptionUpdatedTime = month, SubscriptionDeletedTime = month
            };

        [Fact]
        public void MinimumMonthlyFee_DeletionMarksTheMonthOfDeletion_AndABilledMonthStaysAsBilled()
        {
            // First day of the current UTC month, so the billed row covers the month the add call
            // below works in.
            var thisMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
            using (var db = Db())
            {
                var fee = Profile("minimum-fee");
                // The profile charges the same minimum monthly fee of 30 as the fee rows below.
                fee.MonthlyFee = 30m;
                fee.IsMinimumMonthlyFeeApplicable = true;
                var profile = (PricingProfileData)db.Add(fee);
                db.SaveChanges();
                var profileId = profile.Id;
                db.Add(new SubscriptionData { SubscriptionId = "sub-mmf", PlanName = "Fee plan", AdminId = "erin@example.test", PricingProfileId = profileId, CreatedTime = new DateTime(2026, 9, 1) });
                db.Add(new SubscriptionData { SubscriptionId = "sub-mmf-billed", PlanName = "Fee plan", AdminId = "erin@example.test", PricingProfileId = profileId, CreatedTime = new DateTime(2026, 9, 1) });
                // Rows are written straight to the set, not through the fee-adding method, so
                // deletion and re-adding act on rows whose state is known.
                db.SubscriptionMinimumMonthlyFeeData.Add(MonthlyFee("sub-mmf", profileId, new DateTime(2026, 10, 1), false));
                db.SubscriptionMinimumMonthlyFeeData.Add(MonthlyFee("sub-mmf", profileId, new DateTime(2026, 11, 1), false));
                db.SubscriptionMinimumMonthlyFeeData.Add(MonthlyFee("sub-mmf-billed", profileId, thisMonth, true));
                db.SaveChanges();

                // The deletion falls mid-way through the second month. The asserts expect only
                // that month's row to be marked; the earlier month's row stays unmarked.
                db.MarkSubscriptionDeletedInMinimumMonthlyFee("sub-mmf", new DateTime(2026, 11, 15));
                // This month's row is already invoiced: adding the fee again leaves it alone.
                db.AddMinimumMonthlyFeeForSubscription("sub-mmf-billed");
                db.SaveChanges();
            }
            using (var db = Db())
            {
                // Ordered by start time, so index 0 is the earlier month and index 1 is the month
                // of deletion.
                var rows = db.SubscriptionMinimumMonthlyFeeData.Where(f => f.SubscriptionId == "sub-mmf").OrderBy(f => f.StartTime).ToList();
                Assert.False(rows[0].IsSubscriptionDeleted);
                Assert.True(rows[1].IsSubscriptionDeleted);
                // Still exactly one row, still processed: the add call neither duplicated the
                // invoiced month nor reset it.
                var billed = Assert.Single(db.SubscriptionMinimumMonthlyFeeData.Where(f => f.SubscriptionId == "sub-mmf-billed").ToList());
                Assert.True(billed.IsProcessed);
            }
        }

        // The Infra operations repository (SqlOperationsRepository) on the billing database: an operation read back by its own id, the holder of a
        // deployment updating it twice, and an update from a copy read before those refused with the stored row kept.
        [Fact]
        public void OperationsRepository_ReadsAnOperationByItsId_AndRefusesAnUpdateFromAStaleCopy()
        {
            // Stops with the setup error before the repository is used if the fixture could not
            // build the database.
            Assert.True(_database.Initialized, _database.Error);
            // The repository reaches the billing database through a factory built from the same
            // connection string the other tests use.
            var repository = new SelbeLix.Infra.Operations.Persistence.Sql.SqlOperationsRepository(new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ConnectionString)));
            // Add returns the stored deployment, whose generated id links the two operations added
            // below.
            var deploymentId = repository.Add(new SelbeLix.Infra.Operations.Common.DeploymentInfo
            {
                DeploymentName = "ops", OperationTemplateJson = "{}", InputParameters = new SelbeLix.Infra.Operations.Common.JsonParameters(),
                CreatedOn = DateTime.UtcNow, StartTime = DateTime.UtcNow, CompletedTime = DateTime.UtcNow
            }).DeploymentId;
            repository.Add(new SelbeLix.Infra.Operations.Common.DomainModel.OperationInfo { DeploymentId = deploymentId, OperationName = "first", Order = 1 });
            var second = repository.Add(new SelbeLix.Infra.Operations.Common.DomainModel.OperationInfo { DeploymentId = deploymentId, OperationName = "second", Order = 2 });

            // Looking up the second operation's own id returns that operation, not the first one
            // of the deployment.
            Assert.Equal("second", repository.GetOperation(second.OperationId).OperationName);

            // Two copies of the same row, both read before any update.
            var held = repository.GetDeployment(deploymentId);
            var stale = repository.GetDeployment(deploymentId);
            held.Message = "one";
            // Updating the held copy twice succeeds, so an update leaves that copy current for the
            // next update.
            repository.Update(held);
            held.Message = "two";
            repository.Update(held);
            stale.Message = "stale";
            // The stale copy was read before both updates, so saving it raises a concurrency
            // exception and the stored message stays "two".
            Assert.Throws<System.Data.Entity.Infrastructure.DbUpdateConcurrencyException>(() => repository.Update(stale));
            Assert.Equal("two", repository.GetDeployment(deploymentId).Message);
        }
    }
}
