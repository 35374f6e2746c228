namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Builders;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Diagnostics.CodeAnalysis;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed partial class MRPTable_ConditionsExpression : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MRPTable_ConditionsExpression));
        
        string IMigrationMetadata.Id
        {
            get { return "201601270206419_MRPTable_ConditionsExpression"; }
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
