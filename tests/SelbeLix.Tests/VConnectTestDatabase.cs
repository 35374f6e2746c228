using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Diagnostics;
using System.Threading;
using SelbeLix.Infra.Operations.DeploymentService;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using Xunit;

namespace SelbeLix.Tests
{
    // A fresh vConnect database for one test class: dropped, then its schema made from the model by EF's
    // automatic migration, or (throughDbConfigurer) made empty and taken to the program's schema (Model/ModelSchema) by the
    // factory's InitializeDatabase as the program's start does; returns the factory on it, with
    // SqlClient's pools cleared.
    internal static class VConnectTestDatabase
    {
        public static VConnectRepositoryFactory Create(DatabaseSetting setting, bool throughDbConfigurer = false)
        {
#pragma warning disable 618
            Database.DefaultConnectionFactory = new EntityFramework.PostgreSQL.PgConnectionFactory();
#pragma warning restore 618
            try { DbConfiguration.SetConfiguration(new EntityFramework.PostgreSQL.PgDbConfiguration()); } catch (InvalidOperationException) { }
            var factory = new VConnectRepositoryFactory(setting);
            using (var repo = (VConnectDataContext)factory.Create()) repo.Database.Delete();
            if (throughDbConfigurer)
            {
                using (var conn = new Npgsql.NpgsqlConnection($"Host={setting.ServerName};Database=postgres;Username={setting.UserName};Password={setting.Password}"))
                using (var cmd = new Npgsql.NpgsqlCommand($"CREATE DATABASE {setting.DatabaseName}", conn)) { conn.Open(); cmd.ExecuteNonQuery(); }
                factory.InitializeDatabase(true);
                System.Data.SqlClient.SqlConnection.ClearAllPools();
                return factory;
            }
            var config = new DbMigrationsConfiguration<VConnectDataContext> { AutomaticMigrationsEnabled = true, MigrationsNamespace = "SelbeLix.Tests.NoMigrations", MigrationsAssembly = typeof(VConnectTestDatabase).Assembly };
            config.TargetDatabase = new DbConnectionInfo(VConnectRepositoryFactory.CreateConnectionString(setting), "System.Data.SqlClient");
            new DbMigrator(config).Update();
            // The app checks the database through SqlConnection: pooled sessions of the dropped one are let go.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            return factory;
        }

        // Runs the deployment with the service and provider factory the app's start uses, until it ends (as expected).
        public static IDeploymentData RunDeployment(VConnectRepositoryFactory factory, long deploymentId, DeploymentStatus expected = DeploymentStatus.Completed)
        {
            var repository = new SqlOperationsRepository(factory);
            var settings = new DeploymentOperationsSettings { NewDeploymentsCheckIntervalSeconds = 1, OperationAsyncCheckWaitTimeSeconds = 1, OperationExectionTimeoutHours = 1 };
            var service = new DeploymentService("agent-test", repository, new VConnectOperationsProviderFactory(factory), settings, 1);
            service.Initialize();
            service.Start();
            try
            {
                var watch = Stopwatch.StartNew();
                while (watch.Elapsed < TimeSpan.FromSeconds(60) && repository.GetDeployment(deploymentId).Status < DeploymentStatus.Error) Thread.Sleep(500);
            }
            finally
            {
                service.Stop();
            }
            var deployment = repository.GetDeployment(deploymentId);
            Assert.True(deployment.Status == expected, deployment.Message + deployment.Exception);
            return deployment;
        }
    }
}
