using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;
using System.Resources;
    
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed partial class ComputeInstanceGroup : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ComputeInstanceGroup));
        
        string IMigrationMetadata.Id
        {
            get { return "201511130808497_ComputeInstanceGroup"; }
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
