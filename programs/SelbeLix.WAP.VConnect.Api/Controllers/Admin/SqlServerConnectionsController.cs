/*
 * Exposes admin Web API endpoints to list, validate, add, update and delete SQL Server platform
 * connections. Listing, validation and saving go through a new VConnectConnectionsService built
 * from RepositoryFactory on each call. Deletion goes straight to a data context. Listing and
 * validation return null when the database setting check fails.
 */
using System.Collections.Generic;
using System.Web.Configuration;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Api.Controllers.Admin
{
    /// <summary>
    /// The SQL Server Connections controller
    /// </summary>
    public class SqlServerConnectionsController : VConnectCommonController
    {
        /// <summary>
        /// Creates a fresh service per call over the shared RepositoryFactory; nothing is cached
        /// between requests.
        /// </summary>
        VConnectConnectionsService VConnectConnectionService()
        {
            return new VConnectConnectionsService(RepositoryFactory, true);
        }
        
        /// <summary>
        /// Gets the list of SqlServerConnections for the find query
        /// </summary>
        [HttpGet]
        public List<SqlServerConnectionOut> Get()
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }
            return VConnectConnectionService().GetSqlServerConnections();
        }

        /// <summary>
        /// Validate a SqlServerConnection to open(ping) the server
        /// </summary>
        [HttpPost]
        public bool? ValidateSqlServerConnection(SqlServerConnection connection)
        {
            // A null result means the database setting check failed; otherwise the bool from the
            // service carries the validation result for the given connection.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }
            return VConnectConnectionService().ValidateSqlServerConnection(connection);
        }

        /// <summary>
        /// Add the specified SqlServerConnection to the db
        /// </summary>
        [HttpPost]
        public async Task Add(SqlServerConnection connection)
        {
            (connection as PlatformConnectionImplBase).ConnectionType = ConnectionTypeEnum.SqlServer;
            // ConnectionType is forced to SqlServer before saving; false selects the add path, and
            // no ParamDef is passed, unlike the SPF controller, which sends a scheduled-task
            // setting.
            await VConnectConnectionService().AddOrUpdatePlatformConnection(connection, false, null);
        }

        /// <summary>
        /// Updates the SqlServerConnection 
        /// </summary>
        [HttpPut]
        public async Task Update(SqlServerConnection c)
        {
            // true selects the update path; ConnectionType is not reset here, so it is taken as
            // sent in the body.
            await VConnectConnectionService().AddOrUpdatePlatformConnection(c, true, null);
        }

        /// <summary>
        /// Deletes the SqlServerConnection 
        /// </summary>
        [HttpPost]
        public void Delete([FromBody]int connectionId)
        {
            // The connection id comes from the request body as a bare integer and is removed
            // through the data context.
            using (VConnectDataContext context = GetDataContext())
            {
                context.DeletePlatformConnection(connectionId);
            }
        }
    }
}
