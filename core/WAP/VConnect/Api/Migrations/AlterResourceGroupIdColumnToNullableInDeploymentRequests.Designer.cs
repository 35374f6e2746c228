using System.CodeDom.Compiler;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
using System.Text;
using System.Data.Entity.Migrations.Builders;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data.Entity.Migrations.Model;

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AlterResourceGroupIdColumnToNullableInDeploymentRequests : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AlterResourceGroupIdColumnToNullableInDeploymentRequests));
        
        string IMigrationMetadata.Id
        {
            get { return "201904251226544_AlterResourceGroupIdColumnToNullableInDeploymentRequests"; }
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
