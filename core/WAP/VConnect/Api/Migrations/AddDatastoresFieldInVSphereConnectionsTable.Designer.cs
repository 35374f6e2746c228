namespace SelbeLix.WAP.VConnect.Api.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddDatastoresFieldInVSphereConnectionsTable : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddDatastoresFieldInVSphereConnectionsTable));

        string IMigrationMetadata.Id {
            get { return "201812111113521_AddDatastoresFieldInVSphereConnectionsTable"; }
        }

        string IMigrationMetadata.Source {
            get { return null; }
        }

        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
