namespace SelbeLix.WAP.VConnect.Api.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddUITemplateIdFieldInResourceConfigsTable : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddUITemplateIdFieldInResourceConfigsTable));

        string IMigrationMetadata.Id {
            get { return "201808010620101_AddUITemplateIdFieldInResourceConfigsTable"; }
        }

        string IMigrationMetadata.Source {
            get { return null; }
        }

        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
