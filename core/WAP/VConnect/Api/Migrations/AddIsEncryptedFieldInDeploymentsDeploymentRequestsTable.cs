/*
 * Adds two flag columns through raw SQL, IsEncrypted on DeploymentRequests and
 * IsSecureParamsEncrypted on Deployments. Down removes each one by dropping its default constraint
 * first and then the column itself.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;

    public sealed partial class AddIsEncryptedFieldInDeploymentsDeploymentRequestsTable : DbMigration
    {
        public override void Up()
        {
            // Both ALTERs sit inside the one check on IsEncrypted, so if that column already
            // exists neither column is added. NOT NULL with DEFAULT 0 fills every existing row
            // with 0.
            string sql = @"IF NOT EXISTS(
                                SELECT * 
                                FROM sys.columns 
                                WHERE Name = 'IsEncrypted' AND Object_ID = Object_ID('[dbo].[DeploymentRequests]'))
                            BEGIN 
                                ALTER TABLE [dbo].[DeploymentRequests] ADD [IsEncrypted] BIT NOT NULL  DEFAULT 0


                                ALTER TABLE [dbo].[Deployments] ADD [IsSecureParamsEncrypted] BIT NOT NULL  DEFAULT 0
                            END
                     ";

            Sql(sql);
        }

        public override void Down()
        {
            // In this template {0} is the table and {1} is the column. SQL Server will not drop a
            // column while a default constraint is bound to it, so the constraint name is looked
            // up and dropped before the column.
            string constraintName = @"SELECT @ConstraintName = Name
FROM SYS.DEFAULT_CONSTRAINTS
WHERE PARENT_OBJECT_ID = OBJECT_ID('{0}')
AND PARENT_COLUMN_ID = (
    Select column_id FROM sys.columns
    WHERE
        NAME = N'{1}' AND object_id = OBJECT_ID(N'{0}')
)
IF @ConstraintName IS NOT NULL
EXEC('ALTER TABLE {0} DROP CONSTRAINT ' + @ConstraintName)


IF EXISTS(SELECT* FROM syscolumns WHERE id= object_id('{0}') and name = '{1}')
EXEC('ALTER TABLE {0} DROP COLUMN {1}')
";


            // This yields OBJECT_ID('[dbo].[DeploymentRequests]') and NAME = N'IsEncrypted' in
            // every placeholder.
            string isEncrpytedColumnDropSql = string.Format(constraintName, "[dbo].[DeploymentRequests]", "IsEncrypted");
            string isSecureParamsEncryptedColumnDropSql = string.Format(constraintName, "[Deployments]", "IsSecureParamsEncrypted");

            // The template assigns @ConstraintName without declaring it, so it is declared once
            // here and shared by both fragments.
            string sql = @"IF EXISTS(
                                SELECT *
                                FROM sys.columns
                                WHERE Name = 'IsEncrypted' AND Object_ID = Object_ID('[dbo].[DeploymentRequests]'))
                            BEGIN
                                declare @ConstraintName nvarchar(200) "
                                + isEncrpytedColumnDropSql
                                + isSecureParamsEncryptedColumnDropSql
                            + "END ";

            Sql(sql);
        }
    }
}
