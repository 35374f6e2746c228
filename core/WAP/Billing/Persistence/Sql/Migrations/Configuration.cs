#region

using System.Data.Entity.Migrations;

#endregion

namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<BillingDbContext>
    {
        public Configuration()
        {
            // Every model change needs an explicit migration class.
            AutomaticMigrationsEnabled = false;
            // The migrations in this folder describe other tables and columns than BillingDbContext's model (they
            // alter columns none of them creates); the schema comes from Model/ModelSchema, which EF wrote from the model.
            MigrationsNamespace = typeof(Model.ModelSchema).Namespace;
        }

        protected override void Seed(BillingDbContext context)
        {
            //  This method will be called after migrating to the latest version.
            new BillingDBSeeder(context).SeedAndMigrateData();
            // Stamped only after seeding returns, so a failed seed leaves the old version.
            MarkDBAsCurrentVersion(context);
        }

        internal void MarkDBAsCurrentVersion(BillingDbContext context)
        {
            context.UpdateCurrentConfiguredDBVersion(BillingDbContext.DatabaseVersion);
        }
    }
}
