namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed partial class VMConfigDataRemoveFKConnection : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VMConfigDataRemoveFKConnection));
        
        string IMigrationMetadata.Id
        {
            get { return "201509011926595_VMConfigDataRemoveFKConnection"; }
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
