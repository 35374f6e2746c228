namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed partial class IpAddressPool : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IpAddressPool));
        
        string IMigrationMetadata.Id
        {
            get { return "201411160859119_IpAddressPool"; }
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
