namespace SelbeLix.WAP.VConnect.Api.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddQuotaIdInSubscriptionsTable : DbMigration, IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddQuotaIdInSubscriptionsTable));

        public AddQuotaIdInSubscriptionsTable() {
        }

        string IMigrationMetadata.Id {
            get { return "201712050528484_AddQuotaIdInSubscriptionsTable"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
