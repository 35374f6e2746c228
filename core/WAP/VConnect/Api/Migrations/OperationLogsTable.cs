namespace SelbeLix.WAP.VConnect.Api.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed class OperationLogsTable : DbMigration, IMigrationMetadata {
        public override void Up()
        {
            CreateTable(
                "dbo.OperationLogs",
                c => new
                    {
                        Id = c.Long(nullable: false,identity: true),
                        UniqueId = c.Long(nullable: false),
                        Name = c.String(maxLength: 128),
                        SubscriptionId = c.String(maxLength: 128),
                        User = c.String(maxLength: 128),
                        Status = c.String(maxLength: 128),
                        ServiceName = c.String(maxLength: 128),
                        Description = c.String(),
                        ExtendedInfo = c.String(),
                        Cancellable = c.String(maxLength: 128),
                        Created = c.DateTime(nullable: false),
                        Modified = c.DateTime(nullable: false),
                        State = c.String(maxLength: 20),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            AddColumn("dbo.VMConfigs", "LastOperationId", c => c.Long(nullable: false));
        }
        
        public override void Down()
        {
            DropIndex("dbo.OperationLogs", new[] { "SubscriptionId" });
            DropColumn("dbo.VMConfigs", "LastOperationId");
            DropTable("dbo.OperationLogs");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201411181505097_OperationLogsTable"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(OperationLogsTable));
    }
}
