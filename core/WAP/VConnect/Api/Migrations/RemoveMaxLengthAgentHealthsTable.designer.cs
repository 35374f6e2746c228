namespace SelbeLix.WAP.VConnect.Api.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Builders;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Data.Entity.Migrations.Model;
    using System.Data.Entity.Migrations.Utilities;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed partial class RemoveMaxLengthAgentHealthsTable : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemoveMaxLengthAgentHealthsTable));
        
        string IMigrationMetadata.Id {
            get { return "201611031028112_RemoveMaxLengthAgentHealthsTable"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
