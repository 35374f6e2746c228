/*
 * Both Up and Down are empty, so applying or reverting this migration alters no tables or columns.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddQuotaIdInSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
