/*
 * Creates, updates and deletes a tenant's Isilon shared folders. The cluster settings come from
 * the subscription through the given repository, and each call gets a fresh FileShareService over
 * an IsilonFileShareManager. The asynchronous service calls are run on the thread pool and waited
 * on, so these methods block until the cluster work ends.
 */
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs
{
    /// <summary>
    /// A tenant's shared folders on the Isilon cluster of its subscription's file-share
    /// connection, within the caller's unit of work (PersistenceServiceHelper).
    /// </summary>
    public static class IsilonRPFolders
    {
        public static SharedFolderOut CreateIsilonSharedFolder(IVConnectRepository repository, Subscription subscription, SharedFolderIn folderInput)
        {
            // Requires the repository to be a VConnectDataContext, or the cast throws. The
            // subscription's linked quota ids are resolved to quota settings, which the service
            // receives when it creates the folder.
            var quotaIds = ((VConnectDataContext)repository).GetSubscriptionLinkedQuotaIds(subscription.SubscriptionId).ToArray();
            var quotaSettings = new QuotasService(PersistenceServiceHelper.RepositoryFactory.Factory, true).GetQuotaSettings(quotaIds);
            var service = GetFileShareService(repository, subscription.SubscriptionId);
            // Blocks on the thread-pool task. A failure surfaces wrapped in an AggregateException.
            return Task.Run(() => service.CreateSharedFolder(subscription, folderInput, quotaSettings)).Result;
        }

        public static SharedFolderOut UpdateIsilonSharedFolder(IVConnectRepository repository, string subscriptionId, SharedFolderIn folderInput)
        {
            var service = GetFileShareService(repository, subscriptionId);
            return Task.Run(() => service.UpdateSharedFolder(folderInput)).Result;
        }

        public static void DeleteIsilonSharedFolder(IVConnectRepository repository, string subscriptionId, string sharedFolderName, bool isForceDelete)
        {
            var service = GetFileShareService(repository, subscriptionId);
            // Waits for completion, and errors arrive wrapped in an AggregateException as in
            // create and update.
            Task.Run(() => service.DeleteSharedFolder(subscriptionId, sharedFolderName, isForceDelete)).Wait();
        }

        // As IsilonRPSetting.CreateFileShareService, on the unit of work's repository.
        static FileShareService GetFileShareService(IVConnectRepository repository, string subscriptionId)
        {
            // The same manager instance is passed as both of the service's two manager arguments.
            var manager = new IsilonFileShareManager(IsilonRPSetting.GetIsilonSetting(repository, subscriptionId), "ifs");
            return new FileShareService(PersistenceServiceHelper.RepositoryFactory.Factory, manager, manager);
        }
    }
}
