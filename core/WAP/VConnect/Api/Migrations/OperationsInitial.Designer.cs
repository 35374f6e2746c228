namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed partial class OperationsInitial : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OperationsInitial));
        
        string IMigrationMetadata.Id
        {
            get { return "201412182053183_OperationsInitial"; }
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
