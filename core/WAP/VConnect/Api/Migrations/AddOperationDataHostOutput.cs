namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed class AddOperationDataHostOutput : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddOperationDataHostOutput));
        
        string IMigrationMetadata.Id
        {
            get { return "201701310555529_AddOperationDataHostOutput"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.Operations", "HostOutput", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Operations", "HostOutput");
        }
    }
}
