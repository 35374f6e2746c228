/*
 * Exposes create, read, update and delete for backup-platform connections, plus a storage-policy
 * lookup. Reads and writes go through a VConnectConnectionsService built per call over the
 * controller's repository factory. Delete goes straight to the data context. The storage-policy
 * lookup talks to the platform's web console directly with the credentials in the request, without
 * using any stored connection.
 */
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using WebAPI.OutputCache;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault;

namespace SelbeLix.Api.Controllers
{
    public class CommvaultConnectionsController : VConnectCommonController
    {
        public CommvaultConnectionsController()
        {
        }

        /// <summary>
        /// A new service is built on every call, so nothing is kept between actions.
        /// </summary>
        private VConnectConnectionsService CreateVConnectConnectionService()
        {
            return new VConnectConnectionsService(RepositoryFactory, true);
        }

        /// <summary>
        ///  Get all Commvault connections
        /// </summary>
        [HttpGet]
        public List<CommvaultConnectionOut> Get()
        {
            // An invalid database setting yields null rather than an empty list, so callers must
            // treat null as not configured.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            VConnectConnectionsService connSvc = CreateVConnectConnectionService();
            return connSvc.GetCommvaultConnections();
        }

        /// <summary>
        ///  Add Backup Connection 
        /// </summary>
        /// <param name="connection">Commvault  Connection</param>
        [HttpPost]
        public async Task Add(CommvaultConnectionIn connection)
        {
            // The type is forced before saving, so this action only ever adds connections of this
            // platform; the false argument selects add rather than update.
            connection.ConnectionType = ConnectionTypeEnum.Commvault;
            await CreateVConnectConnectionService().AddOrUpdatePlatformConnection(connection, false, null);
        }

        /// <summary>
        ///  Update Backup Connection 
        /// </summary>
        /// <param name="c">Commvault  Connection</param>
        [HttpPut]
        public async Task Update(CommvaultConnectionIn c)
        {
            // Passes true for the update flag and, unlike Add, keeps whatever connection type the
            // caller sent.
            await CreateVConnectConnectionService().AddOrUpdatePlatformConnection(c, true, null);
        }

        /// <summary>
        ///  Delete Backup Connection 
        /// </summary>
        /// <param name="connectionId">Commvault  Connection</param>
        [HttpPost]
        public void Delete([FromBody]int connectionId)
        {
            // The data context is disposed as soon as the delete call returns.
            using (VConnectDataContext db = GetDataContext())
            {
                db.DeleteBackupConnection(connectionId);
            }
        }
        /// <summary>
        /// Get Storage Policy  
        /// </summary>
        /// <param name="connection">Commvault  Connection</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CommvaultGetStoragePolicy> GetStoragePolicy(CommvaultConnectionIn connection)
        {
            // The client is built from the URL and credentials in the request body. The token must
            // be fetched before the policy call, which relies on it.
            CommvaultClient qsdb = new CommvaultClient(connection.WebConsoleUrl, connection.UserName, connection.Password);
            await qsdb.GetToken();
            var p = await qsdb.GetStoragePolicy();
            return p;          
        }
    }
}
