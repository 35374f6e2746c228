/*
 * Adds a RootFolderPathForVMFolders text column to the Subscriptions table on upgrade and drops it
 * on rollback.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    public partial class RootFolderPath : DbMigration
    {
        public override void Up()
        {
            // The path is stored as a string of at most 2000 characters.
            AddColumn("dbo.Subscriptions", "RootFolderPathForVMFolders", c => c.String(maxLength: 2000));
        }

        public override void Down()
        {
            DropColumn("dbo.Subscriptions", "RootFolderPathForVMFolders");
        }
    }
}
