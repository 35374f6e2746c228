/*
 * Service catalog transaction log record implementing IServiceCatalogTransactionLogData. It covers
 * the subscription, admin and offer, a billable amount, processed and deleted flags, and their
 * times. It can be built empty or copied from any implementation of the interface.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ServiceCatalogTransactionLogIn : IServiceCatalogTransactionLogData
    {
        public ServiceCatalogTransactionLogIn()
        {

        }

        public ServiceCatalogTransactionLogIn(IServiceCatalogTransactionLogData serviceCatalogTransactionLogIn)
        {
            // DataMapper copies the source's interface members onto this instance. The typed
            // generic call maps by the interface, not by the runtime type of the argument.
            DataMapper.Map<IServiceCatalogTransactionLogData, ServiceCatalogTransactionLogIn>(serviceCatalogTransactionLogIn, this);
        }
        public int Id { get; set; }
        public string SubscriptionId { get; set; }
        public string AdminId { get; set; }
        public string OfferId { get; set; }
        public string OfferName { get; set; }
        public string Description { get; set; }
        public decimal BillableAmount { get; set; }
        public bool IsProcessed { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime DeletedTime { get; set; }
        public DateTime ProcessedTime { get; set; }
    }
}
