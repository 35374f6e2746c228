using System;
using System.Data.Entity;
using System.Linq;
using EntityFramework.PostgreSQL;
using Npgsql;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Xunit;

namespace SelbeLix.Tests
{
    // Billing persistence (041, 072, 028) on PostgreSQL, through BillingDbContext's own Initialize path and repository methods.
    public class BillingPersistenceTests
    {
        private const string DbName = "selbelix_test_billing";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        // An empty database, migrated and seeded by BillingDbContext.Initialize as the billing tool's Migrate command does.
        private static BillingDbContext CreateInitializedDb()
        {
            try { DbConfiguration.SetConfiguration(new PgDbConfiguration()); } catch (InvalidOperationException) { }
            using (var conn = new NpgsqlConnection("Host=127.0.0.1;Database=postgres;Username=selbelix;Password=selbelix"))
            {
                conn.Open();
                NpgsqlConnection.ClearAllPools();
                using (var cmd = new NpgsqlCommand("DROP DATABASE IF EXISTS " + DbName + "; CREATE DATABASE " + DbName, conn)) cmd.ExecuteNonQuery();
            }
            var db = new BillingDbContext(ConnectionString);
            Assert.True(db.Initialize(isAutoMigrate: true, isSeedData: true), db.InitializationErrorMessage);
            return db;
        }

        [Fact]
        public void EmptyDatabase_IsMigratedAndSeeded_ThroughInitialize()
        {
            using (var db = CreateInitializedDb())
            {
                Assert.True(db.IsFullyInitialized);
                Assert.Equal(BillingDbContext.DatabaseVersion, db.GetCurrentConfiguredDBVersion());
                Assert.Equal("default", Assert.Single(db.ListPricingProfileData()).ProfileName);
                Assert.NotEmpty(db.GetAppSettingsGroups());
            }
        }
    }
}
