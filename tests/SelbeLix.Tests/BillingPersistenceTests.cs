using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EntityFramework.PostgreSQL;
using Npgsql;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Xunit;

namespace SelbeLix.Tests
{
    // Billing persistence (041, 072, 028) on PostgreSQL, through BillingDbContext's own Initialize path and repository methods.
    public class BillingPersistenceTests : IClassFixture<BillingPersistenceTests.MigratedDatabase>
    {
        private const string DbName = "selbelix_test_billing";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        // An empty database, migrated and seeded once by BillingDbContext.Initialize as the billing tool's Migrate command does.
        public class MigratedDatabase
        {
            public readonly bool Initialized;
            public readonly string Error;

            public MigratedDatabase()
            {
                try { DbConfiguration.SetConfiguration(new PgDbConfiguration()); } catch (InvalidOperationException) { }
                using (var conn = new NpgsqlConnection("Host=127.0.0.1;Database=postgres;Username=selbelix;Password=selbelix"))
                {
                    conn.Open();
                    NpgsqlConnection.ClearAllPools();
                    using (var cmd = new NpgsqlCommand("DROP DATABASE IF EXISTS " + DbName + "; CREATE DATABASE " + DbName, conn)) cmd.ExecuteNonQuery();
                }
                using (var db = new BillingDbContext(ConnectionString))
                {
                    Initialized = db.Initialize(isAutoMigrate: true, isSeedData: true);
                    Error = db.InitializationErrorMessage;
                }
            }
        }

        private readonly MigratedDatabase _database;

        public BillingPersistenceTests(MigratedDatabase database) { _database = database; }

        private static BillingDbContext Db() => new BillingDbContext(ConnectionString);

        private static PricingProfileData Profile(string name) =>
            new PricingProfileData { ProfileName = name, ISOCurrencySymbol = "USD", CurrencySymbol = "$", Region = "default" };

        [Fact]
        public void EmptyDatabase_IsMigratedAndSeeded_ThroughInitialize()
        {
            Assert.True(_database.Initialized, _database.Error);
            using (var db = Db())
            {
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
                Assert.Equal(1, db.ImportMeteredResources(gold, new List<MeteredResourcePriceJson> { cpu }));
                db.SaveChanges();
                Assert.Equal(0, db.ImportMeteredResources(gold, new List<MeteredResourcePriceJson> { cpu }));
                db.SetBaseProfile(new BasePricingProfileMappingDataIn { ProfileId = gold, BaseProfileId = silver });
                db.Add(new SubscriptionData { SubscriptionId = "sub-gold", PlanName = "Gold plan", AdminId = "ada@example.test", PricingProfileId = gold });
                db.SaveChanges();
                // Adding through the licensed path is refused: no licence is activated.
                Assert.ThrowsAny<Exception>(() => db.AddPricingProfile(Profile("bronze")));
            }
            using (var db = Db())
            {
                Assert.Equal("gold", db.GetPricingProfileBySubscriptionId("sub-gold").ProfileName);
                Assert.Equal(1, db.GetNumberOfSubscriptionsAssociatedWithPricingProfile(gold));
                var price = Assert.Single(db.ListMeteredPricingData(gold));
                Assert.Equal(12.5m, price.MonthlyUnitPrice);
                Assert.Equal("systemcenter", Assert.Single(db.GetPricingProfileProviderNames(gold)));
                Assert.Equal("silver", Assert.Single(db.GetBaseProfilesForId(gold)).BaseProfileName);
                // A profile can't be based on itself or on a profile built on it.
                var eligibleForSilver = db.GetEligibleBaseProfileIdsForId(silver);
                Assert.DoesNotContain(silver, eligibleForSilver);
                Assert.DoesNotContain(gold, eligibleForSilver);
                Assert.Contains(db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id, eligibleForSilver);
            }
        }

        [Fact]
        public void UsageRecords_HourlyAndDailyRecords_AndResourceSummaries()
        {
            var t0 = new DateTime(2026, 11, 2, 0, 0, 0, DateTimeKind.Utc);
            var cpu = new Dictionary<string, string> { { "CPU", "2" } };
            using (var db = Db())
            {
                var profileId = db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id;
                db.Add(new SubscriptionData { SubscriptionId = "sub-usage", PlanName = "Usage plan", AdminId = "bob@example.test", PricingProfileId = profileId });
                db.Add(new UsageRecordData
                {
                    EventId = 7, SubscriptionId = "sub-usage", ProviderName = "systemcenter", ServiceType = "VirtualMachine", ResourceId = "vm-1",
                    Properties = cpu, Resources = cpu, StartTime = t0, EndTime = t0.AddHours(1), CreatedTime = t0
                });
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
                var raw = Assert.Single(db.GetRawUsageRecords(r => r.SubscriptionId == "sub-usage" && !r.IsProcessed).ToList());
                Assert.Equal("2", raw.Resources["CPU"]);
                var hours = db.GetBillingHourlyRecords(r => r.SubscriptionId == "sub-usage", q => q.OrderByDescending(r => r.StartTime), take: 1).ToList();
                Assert.Equal(t0.AddHours(1), Assert.Single(hours).StartTime);
                Assert.True(db.IsAnyBillingHourlyRecords(r => r.SubscriptionId == "sub-usage" && r.BillableCost == 1.5m));
                var day = Assert.Single(db.GetBillingResourceDailySummary("sub-usage", t0, t0.AddDays(1)));
                Assert.Equal(3m, day.BillableCost);
                Assert.Equal("Usage plan", day.PlanName);
                Assert.Equal("bob@example.test", day.AdminId);
                Assert.Equal(4, Assert.Single(db.GetBillingMonthlyResourceSummary(m => m.SubscriptionId == "sub-usage" && m.StartTime == new DateTime(2026, 11, 1))).BillableUnits);
            }
        }
    }
}
