/*
 * Declares an empty class with only a parameterless constructor and no fields, properties or
 * methods, so it holds no state and offers nothing for other code to call.
 */
using SelbeLix.Api.ParamsHelper;
using SelbeLix.Common.Persistence.DataContracts.Environment;
using SelbeLix.WAP.VConnect.Api.Common;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Persistence;
using SelbeLix.WAP.VConnect.Api.Service.PlatformImplementations.VSphere;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.DataContracts.Isilon;
using SelbeLix.WAP.VConnect.DataContracts.VRA;
using SelbeLix.WAP.VConnect.DataContracts.VSphere;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Entities;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using SelbeLix.WAP.VConnect.Platforms.Isilon;
using SelbeLix.WAP.VConnect.Platforms.VRA;
using SelbeLix.WAP.VConnect.Platforms.VSphere;
using System.Net.Http;
using System.Web.Http;

namespace SelbeLix.WAP.VConnect.Api.Attic
{
    /// <summary>
    /// Does not implement IHttpController, either directly or through ApiController, so Web API's
    /// controller discovery passes it over despite the Controller suffix.
    /// </summary>
    public class OldTenantController
    {
        /// <summary>
        /// Empty, so creating an instance runs no code beyond the Object constructor.
        /// </summary>
        public OldTenantController()
        {
        }
    }
}
