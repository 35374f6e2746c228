namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed partial class AddOperationsTemplateTable : DbMigration, IMigrationMetadata
    {
       
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddOperationsTemplateTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201701110540580_AddOperationsTemplateTable"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
