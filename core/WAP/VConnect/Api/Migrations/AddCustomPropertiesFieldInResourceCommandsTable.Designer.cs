namespace SelbeLix.WAP.VConnect.Api.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddCustomPropertiesFieldInResourceCommandsTable : DbMigration, IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddCustomPropertiesFieldInResourceCommandsTable));

        public AddCustomPropertiesFieldInResourceCommandsTable() {
        }

        string IMigrationMetadata.Id {
            get { return "201712141042421_AddCustomPropertiesFieldInResourceCommandsTable"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
