// Stands in for the Partner Center SDK 1.x service side (PartnerService, PartnerCredentials, IAggregatePartner and
// its operations). There is no Partner Center here: each partner application gets one in-memory account that keeps
// the customers, users, orders, subscriptions and licence assignments that calls create. The offer catalogue, the
// Azure rate card and Azure utilization rows come from Microsoft, so they hold only what a test or an example puts
// there through PartnerAccount.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Store.PartnerCenter.Models;
using Microsoft.Store.PartnerCenter.Models.Analytics;
using Microsoft.Store.PartnerCenter.Models.Customers;
using Microsoft.Store.PartnerCenter.Models.Licenses;
using Microsoft.Store.PartnerCenter.Models.Offers;
using Microsoft.Store.PartnerCenter.Models.Orders;
using Microsoft.Store.PartnerCenter.Models.Query;
using Microsoft.Store.PartnerCenter.Models.RateCards;
using Microsoft.Store.PartnerCenter.Models.Subscriptions;
using Microsoft.Store.PartnerCenter.Models.Users;
using Microsoft.Store.PartnerCenter.Models.Utilizations;
using Microsoft.Store.PartnerCenter.Subscriptions;

namespace Microsoft.Store.PartnerCenter
{
    /// <summary>A token and its expiry.</summary>
    public class AuthenticationToken
    {
        public AuthenticationToken(string token, DateTimeOffset expiryTime) { Token = token; ExpiryTime = expiryTime; }
        public string Token { get; }
        public DateTimeOffset ExpiryTime { get; }
        public bool IsExpired() => DateTimeOffset.UtcNow > ExpiryTime;
    }

    public interface IPartnerCredentials
    {
        string ApplicationId { get; }
        AuthenticationToken Token { get; }
    }

    /// <summary>Raised for a failed call, as the service's errors are.</summary>
    public class PartnerException : Exception
    {
        public PartnerException(string message) : base(message) { }
    }

    /// <summary>The in-memory account of one partner application.</summary>
    public sealed class PartnerAccount
    {
        private static readonly Dictionary<string, PartnerAccount> Accounts = new Dictionary<string, PartnerAccount>(StringComparer.OrdinalIgnoreCase);

        public static PartnerAccount For(string applicationId)
        {
            lock (Accounts)
            {
                if (!Accounts.TryGetValue(applicationId ?? "", out var account)) Accounts[applicationId ?? ""] = account = new PartnerAccount();
                return account;
            }
        }

        internal readonly List<Customer> Customers = new List<Customer>();
        internal readonly Dictionary<string, List<CustomerUser>> Users = new Dictionary<string, List<CustomerUser>>();
        internal readonly Dictionary<string, List<Subscription>> Subscriptions = new Dictionary<string, List<Subscription>>();
        internal readonly Dictionary<string, List<Order>> Orders = new Dictionary<string, List<Order>>();
        internal readonly Dictionary<string, HashSet<string>> UserSkus = new Dictionary<string, HashSet<string>>();
        internal readonly Dictionary<string, List<Offer>> OffersByCountry = new Dictionary<string, List<Offer>>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, List<AzureUtilizationRecord>> Utilization = new Dictionary<string, List<AzureUtilizationRecord>>();

        /// <summary>The Azure rate card the account answers with (none until one is set).</summary>
        public AzureRateCard AzureRateCard { get; set; }

        /// <summary>Puts an offer into the catalogue of a country.</summary>
        public void AddOffer(string country, Offer offer)
        {
            lock (this) List(OffersByCountry, country).Add(offer);
        }

        /// <summary>Records Azure usage of a customer's subscription.</summary>
        public void AddUtilization(string customerId, string subscriptionId, AzureUtilizationRecord record)
        {
            lock (this) List(Utilization, customerId + "/" + subscriptionId).Add(record);
        }

        internal static List<T> List<T>(Dictionary<string, List<T>> map, string key)
        {
            if (!map.TryGetValue(key, out var list)) map[key] = list = new List<T>();
            return list;
        }

        internal Customer Customer(string id)
            => Customers.FirstOrDefault(c => c.Id == id) ?? throw new PartnerException("Customer " + id + " not found.");

        internal Offer FindOffer(string offerId)
            => OffersByCountry.Values.SelectMany(o => o).FirstOrDefault(o => o.Id == offerId);
    }

    public class PartnerService
    {
        public static PartnerService Instance { get; } = new PartnerService();

        public IAggregatePartner CreatePartnerOperations(IPartnerCredentials credentials)
        {
            if (credentials?.Token == null || string.IsNullOrEmpty(credentials.Token.Token))
                throw new PartnerException("The partner credentials carry no token.");
            return new AggregatePartner(PartnerAccount.For(credentials.ApplicationId));
        }
    }

    public interface IAggregatePartner
    {
        CustomerCollectionOperations Customers { get; }
        OfferCollectionOperations Offers { get; }
        DomainCollectionOperations Domains { get; }
        RateCardOperations RateCards { get; }
        ResourceCollectionEnumerators Enumerators { get; }
    }

    internal sealed class AggregatePartner : IAggregatePartner
    {
        public AggregatePartner(PartnerAccount account)
        {
            Customers = new CustomerCollectionOperations(account);
            Offers = new OfferCollectionOperations(account);
            Domains = new DomainCollectionOperations(account);
            RateCards = new RateCardOperations(account);
            Enumerators = new ResourceCollectionEnumerators(account);
        }

        public CustomerCollectionOperations Customers { get; }
        public OfferCollectionOperations Offers { get; }
        public DomainCollectionOperations Domains { get; }
        public RateCardOperations RateCards { get; }
        public ResourceCollectionEnumerators Enumerators { get; }
    }

    public abstract class AccountOperations
    {
        internal readonly PartnerAccount Account;
        internal AccountOperations(PartnerAccount account) { Account = account; }
        internal T Locked<T>(Func<T> work) { lock (Account) return work(); }
    }

    public class CustomerCollectionOperations : AccountOperations
    {
        internal CustomerCollectionOperations(PartnerAccount account) : base(account) { }

        public CustomerOperations ById(string customerId) => new CustomerOperations(Account, customerId);
        public CustomerOperations this[string customerId] => ById(customerId);

        public Task<SeekBasedResourceCollection<Customer>> GetAsync()
            => Task.FromResult(Locked(() => new SeekBasedResourceCollection<Customer>(Account.Customers.ToList())));

        public Task<Customer> CreateAsync(Customer newCustomer) => Task.FromResult(Locked(() =>
        {
            var domain = newCustomer.CompanyProfile?.Domain;
            if (string.IsNullOrEmpty(domain)) throw new PartnerException("The customer's domain is required.");
            if (Account.Customers.Any(c => string.Equals(c.CompanyProfile?.Domain, domain, StringComparison.OrdinalIgnoreCase)))
                throw new PartnerException("The domain " + domain + " is already in use.");
            var id = Guid.NewGuid().ToString();
            newCustomer.Id = id;
            newCustomer.CommerceId = Guid.NewGuid().ToString();
            newCustomer.CompanyProfile.TenantId = id;
            newCustomer.RelationshipToPartner = CustomerPartnerRelationship.Reseller;
            newCustomer.AllowDelegatedAccess = true;
            newCustomer.UserCredentials = new UserCredentials { UserName = "admin", Password = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Substring(0, 16) };
            Account.Customers.Add(newCustomer);
            return newCustomer;
        }));
    }

    public class CustomerOperations : AccountOperations
    {
        private readonly string customerId;

        internal CustomerOperations(PartnerAccount account, string customerId) : base(account)
        {
            this.customerId = customerId;
            Users = new CustomerUserCollectionOperations(account, customerId);
            Subscriptions = new SubscriptionCollectionOperations(account, customerId);
            SubscribedSkus = new SubscribedSkuOperations(account, customerId);
            Orders = new OrderCollectionOperations(account, customerId);
            Analytics = new CustomerAnalyticsOperations(account, customerId);
        }

        public CustomerUserCollectionOperations Users { get; }
        public SubscriptionCollectionOperations Subscriptions { get; }
        public SubscribedSkuOperations SubscribedSkus { get; }
        public OrderCollectionOperations Orders { get; }
        public CustomerAnalyticsOperations Analytics { get; }

        public Customer Get() => Locked(() => Account.Customer(customerId));
        public Task<Customer> GetAsync() => Task.FromResult(Get());

        /// <summary>Removes the customer with its users, orders and subscriptions.</summary>
        public Task DeleteAsync() => Task.FromResult(Locked(() =>
        {
            Account.Customers.Remove(Account.Customer(customerId));
            Account.Users.Remove(customerId);
            Account.Subscriptions.Remove(customerId);
            Account.Orders.Remove(customerId);
            return true;
        }));
    }

    public class CustomerUserCollectionOperations : AccountOperations
    {
        private readonly string customerId;
        internal CustomerUserCollectionOperations(PartnerAccount account, string customerId) : base(account) { this.customerId = customerId; }

        internal List<CustomerUser> List() { Account.Customer(customerId); return PartnerAccount.List(Account.Users, customerId); }

        public CustomerUserOperations ById(string userId) => new CustomerUserOperations(Account, customerId, userId);

        public SeekBasedResourceCollection<CustomerUser> Get() => Locked(() => new SeekBasedResourceCollection<CustomerUser>(List().ToList()));
        public Task<SeekBasedResourceCollection<CustomerUser>> GetAsync() => Task.FromResult(Get());

        public CustomerUser Create(CustomerUser newUser) => Locked(() =>
        {
            var users = List();
            if (users.Any(u => string.Equals(u.UserPrincipalName, newUser.UserPrincipalName, StringComparison.OrdinalIgnoreCase)))
                throw new PartnerException("A user with the name " + newUser.UserPrincipalName + " already exists.");
            newUser.Id = Guid.NewGuid().ToString();
            users.Add(newUser);
            return newUser;
        });
    }

    public class CustomerUserOperations : AccountOperations
    {
        private readonly string customerId;
        private readonly string userId;

        internal CustomerUserOperations(PartnerAccount account, string customerId, string userId) : base(account)
        {
            this.customerId = customerId;
            this.userId = userId;
            Licenses = new LicenseOperations(this);
            LicenseUpdates = new LicenseUpdateOperations(this);
        }

        public LicenseOperations Licenses { get; }
        public LicenseUpdateOperations LicenseUpdates { get; }

        internal CustomerUser User()
            => new CustomerUserCollectionOperations(Account, customerId).List().FirstOrDefault(u => u.Id == userId)
               ?? throw new PartnerException("User " + userId + " not found.");

        internal HashSet<string> Skus()
        {
            User();
            if (!Account.UserSkus.TryGetValue(customerId + "/" + userId, out var skus)) Account.UserSkus[customerId + "/" + userId] = skus = new HashSet<string>();
            return skus;
        }

        internal IEnumerable<SubscribedSku> CustomerSkus() => new SubscribedSkuOperations(Account, customerId).Compute();

        public CustomerUser Patch(CustomerUser user) => Locked(() =>
        {
            var existing = User();
            if (user.DisplayName != null) existing.DisplayName = user.DisplayName;
            if (user.FirstName != null) existing.FirstName = user.FirstName;
            if (user.LastName != null) existing.LastName = user.LastName;
            if (user.UsageLocation != null) existing.UsageLocation = user.UsageLocation;
            if (user.UserPrincipalName != null) existing.UserPrincipalName = user.UserPrincipalName;
            if (user.PasswordProfile != null) existing.PasswordProfile = user.PasswordProfile;
            return existing;
        });

        public void Delete() => Locked(() =>
        {
            new CustomerUserCollectionOperations(Account, customerId).List().Remove(User());
            Account.UserSkus.Remove(customerId + "/" + userId);
            return true;
        });
    }

    public class LicenseOperations
    {
        private readonly CustomerUserOperations user;
        internal LicenseOperations(CustomerUserOperations user) { this.user = user; }

        public Task<ResourceCollection<License>> GetAsync() => Task.FromResult(user.Locked(() =>
        {
            var skus = user.Skus();
            var licenses = user.CustomerSkus().Where(s => skus.Contains(s.ProductSku.Id))
                .Select(s => new License { ProductSku = s.ProductSku, ServicePlans = s.ServicePlans }).ToList();
            return new ResourceCollection<License>(licenses);
        }));
    }

    public class LicenseUpdateOperations
    {
        private readonly CustomerUserOperations user;
        internal LicenseUpdateOperations(CustomerUserOperations user) { this.user = user; }

        /// <summary>Assigns and removes SKUs; a SKU with no free unit is refused.</summary>
        public LicenseUpdate Create(LicenseUpdate update) => user.Locked(() =>
        {
            if (string.IsNullOrEmpty(user.User().UsageLocation))
                throw new PartnerException("The user has no usage location; licences cannot be assigned.");
            var skus = user.Skus();
            foreach (var removed in update.LicensesToRemove ?? Enumerable.Empty<string>()) skus.Remove(removed);
            var available = user.CustomerSkus().ToDictionary(s => s.ProductSku.Id);
            foreach (var assignment in update.LicensesToAssign ?? Enumerable.Empty<LicenseAssignment>())
            {
                if (skus.Contains(assignment.SkuId)) continue;
                if (!available.TryGetValue(assignment.SkuId, out var sku) || sku.AvailableUnits <= 0)
                    throw new PartnerException("No available licence of SKU " + assignment.SkuId + ".");
                skus.Add(assignment.SkuId);
            }
            return update;
        });
    }

    /// <summary>The SKUs a customer has: one per active subscription, counted against the users' assignments.</summary>
    public class SubscribedSkuOperations : AccountOperations
    {
        private readonly string customerId;
        internal SubscribedSkuOperations(PartnerAccount account, string customerId) : base(account) { this.customerId = customerId; }

        /// <summary>
        /// Each SKU's id and part number here are the offer id its subscriptions share, so a
        /// customer with two active subscriptions of one offer gets one SKU whose units are their
        /// summed quantities; the service's SKU ids are product ids, not offer ids.
        /// </summary>
        internal List<SubscribedSku> Compute()
        {
            Account.Customer(customerId);
            var assigned = Account.UserSkus.Where(kv => kv.Key.StartsWith(customerId + "/", StringComparison.Ordinal)).SelectMany(kv => kv.Value).ToList();
            return PartnerAccount.List(Account.Subscriptions, customerId)
                .Where(s => s.Status == SubscriptionStatus.Active && s.BillingType != BillingType.Usage)
                .GroupBy(s => s.OfferId)
                .Select(g =>
                {
                    var total = g.Sum(s => s.Quantity);
                    var consumed = assigned.Count(a => a == g.Key);
                    return new SubscribedSku
                    {
                        ProductSku = new ProductSku { Id = g.Key, Name = g.First().OfferName, SkuPartNumber = g.Key, TargetType = "User" },
                        TotalUnits = total,
                        ActiveUnits = total,
                        ConsumedUnits = consumed,
                        AvailableUnits = total - consumed,
                        CapabilityStatus = "Enabled",
                    };
                }).ToList();
        }

        public Task<ResourceCollection<SubscribedSku>> GetAsync() => Task.FromResult(Locked(() => new ResourceCollection<SubscribedSku>(Compute())));
    }

    public class CustomerAnalyticsOperations
    {
        internal CustomerAnalyticsOperations(PartnerAccount account, string customerId) { Licenses = new CustomerLicensesAnalytics(account, customerId); }
        public CustomerLicensesAnalytics Licenses { get; }
    }

    public class CustomerLicensesAnalytics : AccountOperations
    {
        private readonly string customerId;

        internal CustomerLicensesAnalytics(PartnerAccount account, string customerId) : base(account)
        {
            this.customerId = customerId;
            Usage = new AnalyticsQuery<CustomerLicensesUsageInsights>(this, (customer, sku) => new CustomerLicensesUsageInsights
            {
                CustomerId = customer.Id, CustomerName = customer.CompanyProfile?.CompanyName,
                WorkloadCode = sku.ProductSku.Id, WorkloadName = sku.ProductSku.Name,
                LicensesActive = sku.ConsumedUnits, LicensesQualified = sku.TotalUnits,
            });
            Deployment = new AnalyticsQuery<CustomerLicensesDeploymentInsights>(this, (customer, sku) => new CustomerLicensesDeploymentInsights
            {
                CustomerId = customer.Id, CustomerName = customer.CompanyProfile?.CompanyName,
                LicensesDeployed = sku.ConsumedUnits, LicensesSold = sku.TotalUnits,
                DeploymentPercent = sku.TotalUnits == 0 ? 0 : 100.0 * sku.ConsumedUnits / sku.TotalUnits,
            });
        }

        public AnalyticsQuery<CustomerLicensesUsageInsights> Usage { get; }
        public AnalyticsQuery<CustomerLicensesDeploymentInsights> Deployment { get; }

        public class AnalyticsQuery<T>
        {
            private readonly CustomerLicensesAnalytics owner;
            private readonly Func<Customer, SubscribedSku, T> map;
            internal AnalyticsQuery(CustomerLicensesAnalytics owner, Func<Customer, SubscribedSku, T> map) { this.owner = owner; this.map = map; }

            public Task<ResourceCollection<T>> GetAsync() => Task.FromResult(owner.Locked(() =>
            {
                var customer = owner.Account.Customer(owner.customerId);
                var skus = new SubscribedSkuOperations(owner.Account, owner.customerId).Compute();
                return new ResourceCollection<T>(skus.Select(s => map(customer, s)).ToList());
            }));
        }
    }

    public class OrderCollectionOperations : AccountOperations
    {
        private readonly string customerId;
        internal OrderCollectionOperations(PartnerAccount account, string customerId) : base(account) { this.customerId = customerId; }

        public OrderOperations ById(string orderId) => new OrderOperations(Account, customerId, orderId);

        public Task<Order> CreateAsync(Order newOrder) => Task.FromResult(Locked(() =>
        {
            Account.Customer(customerId);
            newOrder.Id = Guid.NewGuid().ToString();
            newOrder.ReferenceCustomerId = customerId;
            newOrder.CreationDate = DateTime.UtcNow;
            newOrder.LineItems = (newOrder.LineItems ?? Enumerable.Empty<OrderLineItem>()).ToList();
            foreach (var line in newOrder.LineItems) Subscribe(Account, customerId, newOrder.Id, line);
            PartnerAccount.List(Account.Orders, customerId).Add(newOrder);
            return newOrder;
        }));

        /// <summary>Opens the subscription a line item buys (an add-on under its parent).</summary>
        internal static void Subscribe(PartnerAccount account, string customerId, string orderId, OrderLineItem line)
        {
            if (line.Quantity <= 0) throw new PartnerException("Line item " + line.LineItemNumber + " has no quantity.");
            // An offer id found in no country's catalogue is not refused here: the subscription's
            // name, unit type, auto-renewal and billing type fall back to the line's name or fixed
            // values. The service rejects an unknown offer. The offer may also come from any
            // country's catalogue, not just the customer's.
            var offer = account.FindOffer(line.OfferId);
            var subscriptions = PartnerAccount.List(account.Subscriptions, customerId);
            if (!string.IsNullOrEmpty(line.ParentSubscriptionId) && !subscriptions.Any(s => s.Id == line.ParentSubscriptionId))
                throw new PartnerException("Parent subscription " + line.ParentSubscriptionId + " not found.");
            var now = DateTime.UtcNow;
            var subscription = new Subscription
            {
                Id = Guid.NewGuid().ToString(),
                OfferId = line.OfferId,
                OfferName = offer?.Name ?? line.FriendlyName,
                FriendlyName = line.FriendlyName,
                Quantity = line.Quantity,
                UnitType = offer?.UnitType ?? "Licenses",
                ParentSubscriptionId = string.IsNullOrEmpty(line.ParentSubscriptionId) ? null : line.ParentSubscriptionId,
                CreationDate = now,
                EffectiveStartDate = now,
                CommitmentEndDate = now.AddYears(1),
                Status = SubscriptionStatus.Active,
                AutoRenewEnabled = offer?.IsAutoRenewable ?? true,
                BillingType = offer?.Billing ?? BillingType.License,
                PartnerId = line.PartnerIdOnRecord,
                ContractType = ContractType.Subscription,
                OrderId = orderId,
            };
            subscriptions.Add(subscription);
            line.SubscriptionId = subscription.Id;
        }
    }

    public class OrderOperations : AccountOperations
    {
        private readonly string customerId;
        private readonly string orderId;
        internal OrderOperations(PartnerAccount account, string customerId, string orderId) : base(account) { this.customerId = customerId; this.orderId = orderId; }

        /// <summary>Adds the order's new line items (e.g. add-ons) to the existing order.</summary>
        public Task<Order> PatchAsync(Order order) => Task.FromResult(Locked(() =>
        {
            var existing = PartnerAccount.List(Account.Orders, customerId).FirstOrDefault(o => o.Id == orderId)
                ?? throw new PartnerException("Order " + orderId + " not found.");
            var lines = existing.LineItems.ToList();
            foreach (var line in order.LineItems ?? Enumerable.Empty<OrderLineItem>())
            {
                line.LineItemNumber = lines.Count;
                OrderCollectionOperations.Subscribe(Account, customerId, existing.Id, line);
                lines.Add(line);
            }
            existing.LineItems = lines;
            return existing;
        }));
    }

    public class DomainCollectionOperations : AccountOperations
    {
        internal DomainCollectionOperations(PartnerAccount account) : base(account) { }
        public DomainOperations ByDomain(string domain) => new DomainOperations(Account, domain);
    }

    public class DomainOperations : AccountOperations
    {
        private readonly string domain;
        internal DomainOperations(PartnerAccount account, string domain) : base(account) { this.domain = domain; }

        /// <summary>
        /// Only customers of this account are checked. A name also matches a stored domain that
        /// begins with it and a dot, so "x" matches "x.y". The service checks across all tenants.
        /// </summary>
        public Task<bool> ExistsAsync() => Task.FromResult(Locked(() => Account.Customers.Any(c =>
            c.CompanyProfile?.Domain != null &&
            (string.Equals(c.CompanyProfile.Domain, domain, StringComparison.OrdinalIgnoreCase) ||
             c.CompanyProfile.Domain.StartsWith(domain + ".", StringComparison.OrdinalIgnoreCase)))));
    }

    public class OfferCollectionOperations : AccountOperations
    {
        internal OfferCollectionOperations(PartnerAccount account) : base(account) { }
        public CountryOfferOperations ByCountry(string country) => new CountryOfferOperations(Account, country);
    }

    public class CountryOfferOperations : AccountOperations
    {
        private readonly string country;
        internal CountryOfferOperations(PartnerAccount account, string country) : base(account) { this.country = country; }

        internal List<Offer> Catalogue() => PartnerAccount.List(Account.OffersByCountry, country);

        public Task<ResourceCollection<Offer>> GetAsync() => Task.FromResult(Locked(() => new ResourceCollection<Offer>(Catalogue().ToList())));

        public OfferOperations ById(string offerId) => new OfferOperations(this, offerId);

        public class OfferOperations
        {
            internal OfferOperations(CountryOfferOperations country, string offerId) { AddOns = new OfferAddOnOperations(country, offerId); }
            public OfferAddOnOperations AddOns { get; }
        }

        public class OfferAddOnOperations
        {
            private readonly CountryOfferOperations country;
            private readonly string offerId;
            internal OfferAddOnOperations(CountryOfferOperations country, string offerId) { this.country = country; this.offerId = offerId; }

            public Task<ResourceCollection<Offer>> GetAsync() => Task.FromResult(country.Locked(() => new ResourceCollection<Offer>(
                country.Catalogue().Where(o => o.IsAddOn && o.PrerequisiteOffers != null && o.PrerequisiteOffers.Contains(offerId)).ToList())));
        }
    }

    public class RateCardOperations
    {
        internal RateCardOperations(PartnerAccount account) { Azure = new AzureRateCardOperations(account); }
        public AzureRateCardOperations Azure { get; }
    }

    /// <summary>
    /// Get ignores region. A rate card set on the account comes back unchanged whatever currency is
    /// asked; currency only names the empty card. The service prices in the currency and region
    /// asked for.
    /// </summary>
    public class AzureRateCardOperations : AccountOperations
    {
        internal AzureRateCardOperations(PartnerAccount account) : base(account) { }

        /// <summary>The account's rate card, or one without meters when none was put there.</summary>
        public AzureRateCard Get(string currency = null, string region = null) => Locked(() =>
            Account.AzureRateCard ?? new AzureRateCard { Currency = currency ?? "USD", Locale = "en-US", Meters = new List<AzureMeter>() });
    }

    public class ResourceCollectionEnumerators
    {
        internal ResourceCollectionEnumerators(PartnerAccount account) { Utilization = new UtilizationEnumerators(account); }
        public UtilizationEnumerators Utilization { get; }

        public class UtilizationEnumerators
        {
            internal UtilizationEnumerators(PartnerAccount account) { Azure = new AzureUtilizationEnumeratorFactory(account); }
            public AzureUtilizationEnumeratorFactory Azure { get; }
        }

        public class AzureUtilizationEnumeratorFactory
        {
            private readonly PartnerAccount account;
            internal AzureUtilizationEnumeratorFactory(PartnerAccount account) { this.account = account; }
            /// <summary>
            /// Only a first page built here as a UtilizationPage leads on to further pages; any
            /// other page ends the walk after itself. The SDK's enumerator follows the next link to
            /// the service instead.
            /// </summary>
            public ResourceCollectionEnumerator<ResourceCollection<AzureUtilizationRecord>> Create(ResourceCollection<AzureUtilizationRecord> firstPage)
                => new ResourceCollectionEnumerator<ResourceCollection<AzureUtilizationRecord>>(firstPage, page => (page as UtilizationPage)?.NextPage());
        }
    }

    /// <summary>Walks the pages of a list, starting from its first page.</summary>
    public class ResourceCollectionEnumerator<T> where T : class
    {
        private readonly Func<T, T> next;
        internal ResourceCollectionEnumerator(T first, Func<T, T> next) { Current = first; this.next = next; }

        public T Current { get; private set; }
        public bool HasValue => Current != null;
        public void Next() { Current = Current == null ? null : next(Current); }
        public Task NextAsync() { Next(); return Task.FromResult(0); }
    }

    /// <summary>One page of Azure utilization, with what is needed to read the next.</summary>
    internal sealed class UtilizationPage : SeekBasedResourceCollection<AzureUtilizationRecord>
    {
        private readonly List<AzureUtilizationRecord> all;
        private readonly int offset;
        private readonly int size;

        public UtilizationPage(List<AzureUtilizationRecord> all, int offset, int size)
            : base(all.Skip(offset).Take(size).ToList(), offset + size < all.Count ? (offset + size).ToString() : null)
        {
            this.all = all;
            this.offset = offset;
            this.size = size;
            TotalCount = all.Count;
            if (ContinuationToken != null)
                Links.Next = new Link(new Uri("https://127.0.0.1/utilizations/azure?size=" + size + "&continuationToken=" + ContinuationToken));
        }

        public UtilizationPage NextPage() => ContinuationToken == null ? null : new UtilizationPage(all, offset + size, size);
    }
}

namespace Microsoft.Store.PartnerCenter.Extensions
{
    /// <summary>Makes the credentials the partner operations are created with.</summary>
    public class PartnerCredentials
    {
        public static PartnerCredentials Instance { get; } = new PartnerCredentials();

        private sealed class Credentials : IPartnerCredentials
        {
            public string ApplicationId { get; set; }
            public AuthenticationToken Token { get; set; }
        }

        /// <summary>
        /// App-only sign-in. The stand-in signs nobody in (there is no Azure AD here): it issues a token for
        /// the application, valid for an hour, once the secret and domain are given.
        /// </summary>
        public IPartnerCredentials GenerateByApplicationCredentials(string clientId, string applicationSecret, string aadApplicationDomain,
            string aadAuthorityEndpoint = null, string graphApiEndpoint = null)
        {
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(applicationSecret) || string.IsNullOrEmpty(aadApplicationDomain))
                throw new PartnerException("Application id, secret and domain are required.");
            return new Credentials { ApplicationId = clientId, Token = new AuthenticationToken(Guid.NewGuid().ToString("N"), DateTimeOffset.UtcNow.AddHours(1)) };
        }

        public IPartnerCredentials GenerateByUserCredentials(string clientId, AuthenticationToken authenticationToken,
            Func<AuthenticationToken, Task<AuthenticationToken>> tokenRefresher = null)
        {
            if (authenticationToken == null) throw new ArgumentNullException(nameof(authenticationToken));
            if (authenticationToken.IsExpired() && tokenRefresher != null) authenticationToken = tokenRefresher(authenticationToken).Result;
            return new Credentials { ApplicationId = clientId, Token = authenticationToken };
        }
    }
}

namespace Microsoft.Store.PartnerCenter.Subscriptions
{
    public class SubscriptionCollectionOperations : AccountOperations
    {
        private readonly string customerId;
        internal SubscriptionCollectionOperations(PartnerAccount account, string customerId) : base(account) { this.customerId = customerId; }

        internal List<Subscription> List() { Account.Customer(customerId); return PartnerAccount.List(Account.Subscriptions, customerId); }

        public ResourceCollection<Subscription> Get() => Locked(() => new ResourceCollection<Subscription>(List().ToList()));
        public Task<ResourceCollection<Subscription>> GetAsync() => Task.FromResult(Get());

        public ISubscription ById(string subscriptionId) => new SubscriptionOperations(Account, customerId, subscriptionId);
        public ISubscription this[string subscriptionId] => ById(subscriptionId);
    }

    public interface ISubscription
    {
        Subscription Get();
        Task<Subscription> GetAsync();
        Subscription Patch(Subscription subscription);
        Task<Subscription> PatchAsync(Subscription subscription);
        SubscriptionAddOnOperations AddOns { get; }
        SubscriptionUpgradeOperations Upgrades { get; }
        SubscriptionUtilizationOperations Utilization { get; }
    }

    internal sealed class SubscriptionOperations : AccountOperations, ISubscription
    {
        internal readonly string CustomerId;
        internal readonly string SubscriptionId;

        public SubscriptionOperations(PartnerAccount account, string customerId, string subscriptionId) : base(account)
        {
            CustomerId = customerId;
            SubscriptionId = subscriptionId;
            AddOns = new SubscriptionAddOnOperations(this);
            Upgrades = new SubscriptionUpgradeOperations(this);
            Utilization = new SubscriptionUtilizationOperations(this);
        }

        public SubscriptionAddOnOperations AddOns { get; }
        public SubscriptionUpgradeOperations Upgrades { get; }
        public SubscriptionUtilizationOperations Utilization { get; }

        internal List<Subscription> All() => new SubscriptionCollectionOperations(Account, CustomerId).List();

        internal Subscription Find()
            => All().FirstOrDefault(s => s.Id == SubscriptionId) ?? throw new PartnerException("Subscription " + SubscriptionId + " not found.");

        public Subscription Get() => Locked(Find);
        public Task<Subscription> GetAsync() => Task.FromResult(Get());

        /// <summary>Changes status, quantity, name and auto-renewal as the patch gives them.</summary>
        public Subscription Patch(Subscription patch) => Locked(() =>
        {
            var existing = Find();
            if (patch.Status != SubscriptionStatus.None) existing.Status = patch.Status;
            if (patch.Quantity > 0) existing.Quantity = patch.Quantity;
            if (patch.FriendlyName != null) existing.FriendlyName = patch.FriendlyName;
            if (!ReferenceEquals(patch, existing) && patch.Quantity > 0) existing.AutoRenewEnabled = patch.AutoRenewEnabled;
            return existing;
        });

        public Task<Subscription> PatchAsync(Subscription subscription) => Task.FromResult(Patch(subscription));
    }

    public class SubscriptionAddOnOperations
    {
        private readonly SubscriptionOperations subscription;
        internal SubscriptionAddOnOperations(ISubscription subscription) { this.subscription = (SubscriptionOperations)subscription; }

        public Task<ResourceCollection<Subscription>> GetAsync() => Task.FromResult(subscription.Locked(() =>
        {
            subscription.Find();
            return new ResourceCollection<Subscription>(subscription.All().Where(s => s.ParentSubscriptionId == subscription.SubscriptionId).ToList());
        }));
    }

    public class SubscriptionUpgradeOperations
    {
        private readonly SubscriptionOperations subscription;
        internal SubscriptionUpgradeOperations(ISubscription subscription) { this.subscription = (SubscriptionOperations)subscription; }

        private List<Upgrade> Targets()
        {
            var source = subscription.Find();
            var offer = subscription.Account.FindOffer(source.OfferId);
            return (offer?.UpgradeTargetOffers ?? Enumerable.Empty<string>())
                .Select(id => subscription.Account.FindOffer(id)).Where(o => o != null)
                .Select(o => new Upgrade
                {
                    TargetOffer = o,
                    UpgradeType = UpgradeType.UpgradeWithLicenseTransfer,
                    IsEligible = source.Status == SubscriptionStatus.Active,
                    Quantity = source.Quantity,
                    UpgradeErrors = source.Status == SubscriptionStatus.Active ? new List<UpgradeError>()
                        : new List<UpgradeError> { new UpgradeError { Code = UpgradeErrorCode.SubscriptionNotActive, Description = "The subscription is not active." } },
                }).ToList();
        }

        public Task<ResourceCollection<Upgrade>> GetAsync() => Task.FromResult(subscription.Locked(() => new ResourceCollection<Upgrade>(Targets())));

        /// <summary>Moves the subscription to the target offer: a new subscription opens and the source is suspended.</summary>
        public Task<UpgradeResult> CreateAsync(Upgrade upgrade) => Task.FromResult(subscription.Locked(() =>
        {
            var result = new UpgradeResult { SourceSubscriptionId = subscription.SubscriptionId, UpgradeType = upgrade.UpgradeType };
            var target = Targets().FirstOrDefault(t => t.TargetOffer.Id == upgrade.TargetOffer?.Id);
            if (target == null || !target.IsEligible)
            {
                result.Status = "failed";
                result.UpgradeErrors = target?.UpgradeErrors ?? new List<UpgradeError>
                {
                    new UpgradeError { Code = UpgradeErrorCode.SubscriptionTargetOfferNotFound, Description = "The offer " + upgrade.TargetOffer?.Id + " is not an upgrade target of this subscription." }
                };
                return result;
            }
            var source = subscription.Find();
            var line = new OrderLineItem { OfferId = target.TargetOffer.Id, FriendlyName = target.TargetOffer.Name, Quantity = upgrade.Quantity > 0 ? upgrade.Quantity : source.Quantity };
            OrderCollectionOperations.Subscribe(subscription.Account, subscription.CustomerId, source.OrderId, line);
            source.Status = SubscriptionStatus.Suspended;
            result.TargetSubscriptionId = line.SubscriptionId;
            result.Status = "complete";
            result.UpgradeErrors = new List<UpgradeError>();
            return result;
        }));
    }

    public class SubscriptionUtilizationOperations
    {
        internal SubscriptionUtilizationOperations(ISubscription subscription) { Azure = new AzureUtilizationCollectionOperations((SubscriptionOperations)subscription); }
        public AzureUtilizationCollectionOperations Azure { get; }
    }

    public class AzureUtilizationCollectionOperations
    {
        private readonly SubscriptionOperations subscription;
        private List<AzureUtilizationRecord> lastQuery;

        internal AzureUtilizationCollectionOperations(SubscriptionOperations subscription) { this.subscription = subscription; }

        private List<AzureUtilizationRecord> Rows(DateTimeOffset start, DateTimeOffset end) => subscription.Locked(() =>
        {
            subscription.Find();
            return PartnerAccount.List(subscription.Account.Utilization, subscription.CustomerId + "/" + subscription.SubscriptionId)
                .Where(r => r.UsageStartTime >= start && r.UsageEndTime <= end).OrderBy(r => r.UsageStartTime).ToList();
        });

        /// <summary>The usage rows within the window, a page of pageSize at a time.</summary>
        public ResourceCollection<AzureUtilizationRecord> Query(DateTimeOffset startTime, DateTimeOffset endTime,
            AzureUtilizationGranularity granularity = AzureUtilizationGranularity.Daily, bool showDetails = true, int size = 1000)
        {
            // granularity and showDetails are ignored. Stored rows come back one for one as they
            // were put in, ordered by start time, and only rows lying wholly inside the window are
            // kept. The service aggregates usage daily or hourly as asked.
            lastQuery = Rows(startTime, endTime);
            return new UtilizationPage(lastQuery, 0, size);
        }

        /// <summary>The page after the one a continuation token (from the reader's own nextLink) points at.</summary>
        public ResourceCollection<AzureUtilizationRecord> Seek(string continuationToken, SeekOperation seekOperation = SeekOperation.Next)
        {
            // seekOperation is ignored and the page size is fixed at 1000, whatever size Query
            // used. The token is read as a row offset into the last Query's rows, or into all
            // stored rows if Query was never called on this object.
            if (!int.TryParse(continuationToken, out var offset)) throw new PartnerException("Invalid continuation token.");
            var rows = lastQuery ?? Rows(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
            return new UtilizationPage(rows, offset, 1000);
        }
    }
}
