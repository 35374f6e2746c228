using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class RepeatMergedMigrations718171 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RepeatMergedMigrations718171));
        
        string IMigrationMetadata.Id
        {
            get { return "201707182107422_RepeatMergedMigrations7-18-17-1"; }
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
