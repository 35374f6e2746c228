namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class AddMaxAndMinColumnsInResourceUtilizationTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddMaxAndMinColumnsInResourceUtilizationTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201801110620139_AddMaxAndMinColumnsInResourceUtilizationTable"; }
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
            RenameColumn("dbo.ResourceUtilization", "CurrenctValue", "CurrentValue");
            AddColumn("dbo.ResourceUtilization", "MaxValue", c => c.Long(nullable: false));
            AddColumn("dbo.ResourceUtilization", "MinValue", c => c.Long(nullable: false));
        }
        
        public override void Down()
        {
            AddColumn("dbo.ResourceUtilization", "CurrenctValue", c => c.Long(nullable: false));
            DropColumn("dbo.ResourceUtilization", "MinValue");
            DropColumn("dbo.ResourceUtilization", "MaxValue");
            DropColumn("dbo.ResourceUtilization", "CurrentValue");
        }
    }
}
