/*
 * Serves one connection's backup schedules through a single GET action that delegates to a new
 * BackupSchedulesService per request. Responses are cached on the server for 300 seconds.
 */
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using WebAPI.OutputCache;
using System.Web.Http;
using System.Collections.Generic;

namespace SelbeLix.Api.Controllers
{
    public class BackupsController : VConnectCommonController
    {
        public BackupsController()
        {
        }


        /// <summary>
        /// Gets connection schedules
        /// </summary>
        /// <param name="connectionId">Connection Id</param>
        /// <returns></returns>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        [ActionName("GetConnectionBackupSchedules")]
        public List<BackupScheduleOut> GetConnectionBackupSchedules(int connectionId)
        {
            // Built with false as its second argument, unlike the connection service in
            // AzureConnectionsController.
            BackupSchedulesService connSvc = new BackupSchedulesService(RepositoryFactory, false);
            return connSvc.GetConnectionBackupSchedules(connectionId);
        }
    }
}
