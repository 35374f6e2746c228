using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories
{
    /// <summary>
    /// The e-mail dispatch queue in the vConnect database. Items are returned as tracked rows, so
    /// status changes made by the caller are stored by the context's SaveChanges.
    /// </summary>
    public class EmailDispatcherRepository
    {
        private readonly VConnectDataContext _dbContext;

        public EmailDispatcherRepository(VConnectDataContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Items not yet dispatched (waiting or failed), oldest first.
        /// </summary>
        public List<EmailDispatchQueueData> GetItemsToDispatchFromEmailQueue()
        {
            return _dbContext.EmailDispatchQueue
                .Where(q => q.Status != EmailDispatchStatusEnum.Dispatched)
                .OrderBy(q => q.Id)
                .ToList();
        }

        /// <summary>
        /// Stored at once.
        /// </summary>
        public void AddItemToEmailDispatchQueue(IEmailDispatchQueueData item)
        {
            _dbContext.EmailDispatchQueue.Add(new EmailDispatchQueueData(item));
            _dbContext.SaveChanges();
        }
    }
}
