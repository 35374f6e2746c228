/*
 * Creates table API.AzurePackSubscriptionsInfo with an identity Id key and a non-unique
 * SubscriptionId index; Down drops the index, then the table.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
	using System;
	using System.Data.Entity.Migrations;
	
	public sealed partial class AzurePackSubscriptionsInfoTable : DbMigration
	{
		public override void Up()
		{
			// SubscriptionId is limited to 128 so it can be indexed; all columns but Id and
			// ModifiedDate accept null.
			CreateTable(
				"API.AzurePackSubscriptionsInfo",
				c => new
					{
						Id = c.Int(nullable: false, identity: true),
						SubscriptionId = c.String(maxLength: 128),
						CspSubscriptionId = c.String(maxLength: 254),
						Status = c.String(maxLength: 128),
						UpnSuffix = c.String(),
						ModifiedDate = c.DateTime(nullable: false),
						DeactivatedDate = c.DateTime(),
						DeletedDate = c.DateTime(),
					})
				.PrimaryKey(t => t.Id)
				.Index(t => t.SubscriptionId);
		}
		
		public override void Down()
		{
			DropIndex("API.AzurePackSubscriptionsInfo", new[] { "SubscriptionId" });
			DropTable("API.AzurePackSubscriptionsInfo");
		}
	}
}
