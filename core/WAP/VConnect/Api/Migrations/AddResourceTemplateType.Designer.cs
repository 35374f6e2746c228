namespace SelbeLix.WAP.VConnect.Api.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed partial class AddResourceTemplateType : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddResourceTemplateType));
        
        string IMigrationMetadata.Id {
            get { return "201704251947148_AddResourceTemplateType"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
