using System;
using System.Data.Entity;
using EntityFramework.PostgreSQL;
using Npgsql;
using SelbeLix.WAP.Billing.Persistence.Sql;

namespace SelbeLix.Tests
{
    // A test class's own billing database: dropped, created empty, then migrated and seeded by
    // BillingDbContext.Initialize as the billing tool's Migrate command does.
    internal static class BillingTestDatabase
    {
        public static bool Create(string dbName, out string error)
        {
            try { DbConfiguration.SetConfiguration(new PgDbConfiguration()); } catch (InvalidOperationException) { }
            // The app's local key-value store folder, which its installation makes (the tests keep DB settings there).
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data", "products", "selbelix", "wap", "admin"));
            // The billing API builds its agent service once per process for the first database it serves
            // (AgentController's static); a test class hosting the API on its own database needs it built anew.
            typeof(SelbeLix.WAP.Billing.Api.Controllers.AgentController).GetField("agentManagerService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            using (var conn = new NpgsqlConnection("Host=127.0.0.1;Database=postgres;Username=selbelix;Password=selbelix"))
            {
                conn.Open();
                NpgsqlConnection.ClearAllPools();
                using (var cmd = new NpgsqlCommand("DROP DATABASE IF EXISTS " + dbName + "; CREATE DATABASE " + dbName, conn)) cmd.ExecuteNonQuery();
            }
            using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + dbName + ";User ID=selbelix;Password=selbelix"))
            {
                var initialized = db.Initialize(isAutoMigrate: true, isSeedData: true);
                error = db.InitializationErrorMessage;
                return initialized;
            }
        }
    }
}
