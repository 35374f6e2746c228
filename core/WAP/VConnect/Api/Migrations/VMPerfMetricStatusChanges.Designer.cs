using System.CodeDom.Compiler;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class VMPerfMetricStatusChanges : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VMPerfMetricStatusChanges));
        
        string IMigrationMetadata.Id
        {
            get { return "201902041427212_VMPerfMetricStatusChanges"; }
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
