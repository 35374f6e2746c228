/*
 * Gives Operations rows a ParentOperationId that points at another row of the same table, creating
 * parent–child links between operations; Down undoes these steps.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddParentOperationIdFieldOperationsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Operations", "ParentOperationId", c => c.Long());
            CreateIndex("dbo.Operations", "ParentOperationId");
            // Self-referencing key: each non-null ParentOperationId must match an existing
            // OperationId.
            AddForeignKey("dbo.Operations", "ParentOperationId", "dbo.Operations", "OperationId");
        }
        
        public override void Down()
        {
            // The key is dropped first because it depends on the column removed below.
            DropForeignKey("dbo.Operations", "ParentOperationId", "dbo.Operations");
            DropIndex("dbo.Operations", new[] { "ParentOperationId" });
            DropColumn("dbo.Operations", "ParentOperationId");
        }
    }
}
