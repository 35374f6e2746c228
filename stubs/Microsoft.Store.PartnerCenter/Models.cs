// Stands in for the Partner Center SDK 1.x models (Microsoft.Store.PartnerCenter.Models.*): customers, users,
// offers, orders, subscriptions, licences, rate card, utilization records; only the members the project uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Store.PartnerCenter.Models
{
    public class Address
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class Link
    {
        public Link(Uri uri, string method = "GET", IEnumerable<KeyValuePair<string, string>> headers = null)
        {
            Uri = uri;
            Method = method;
            Headers = headers?.ToList() ?? new List<KeyValuePair<string, string>>();
        }

        public Uri Uri { get; }
        public string Method { get; }
        public List<KeyValuePair<string, string>> Headers { get; }
    }

    public class StandardResourceCollectionLinks
    {
        public Link Self { get; set; }
        public Link Next { get; set; }
        public Link Previous { get; set; }
    }

    /// <summary>One page of a list the service returns.</summary>
    public class ResourceCollection<T>
    {
        public ResourceCollection(IEnumerable<T> items) { Items = items.ToList(); TotalCount = Items.Count(); }
        public IEnumerable<T> Items { get; }
        public int TotalCount { get; protected set; }
        public StandardResourceCollectionLinks Links { get; set; } = new StandardResourceCollectionLinks();
    }

    /// <summary>A page that continues with a continuation token.</summary>
    public class SeekBasedResourceCollection<T> : ResourceCollection<T>
    {
        public SeekBasedResourceCollection(IEnumerable<T> items, string continuationToken = null) : base(items) { ContinuationToken = continuationToken; }
        public string ContinuationToken { get; }
    }
}

namespace Microsoft.Store.PartnerCenter.Models.Query
{
    public enum SeekOperation { Next, Previous, First }
}

namespace Microsoft.Store.PartnerCenter.Models.Customers
{
    using Microsoft.Store.PartnerCenter.Models;

    public enum CustomerPartnerRelationship { Unknown, Reseller, Advisor, None }

    public class CustomerCompanyProfile
    {
        public string TenantId { get; set; }
        public string Domain { get; set; }
        public string CompanyName { get; set; }
    }

    public class CustomerBillingProfile
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Culture { get; set; }
        public string Language { get; set; }
        public string CompanyName { get; set; }
        public Address DefaultAddress { get; set; }
    }

    public class UserCredentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class Customer
    {
        public string Id { get; set; }
        public string CommerceId { get; set; }
        public CustomerCompanyProfile CompanyProfile { get; set; }
        public CustomerBillingProfile BillingProfile { get; set; }
        public CustomerPartnerRelationship RelationshipToPartner { get; set; }
        public bool? AllowDelegatedAccess { get; set; }
        public string AssociatedPartnerId { get; set; }
        public UserCredentials UserCredentials { get; set; }
    }
}

namespace Microsoft.Store.PartnerCenter.Models.Users
{
    public class PasswordProfile
    {
        public bool ForceChangePassword { get; set; }
        public string Password { get; set; }
    }

    public class CustomerUser
    {
        public string Id { get; set; }
        public string UserPrincipalName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string UsageLocation { get; set; }
        public PasswordProfile PasswordProfile { get; set; }
        public DateTime? LastDirectorySyncTime { get; set; }
    }
}

namespace Microsoft.Store.PartnerCenter.Models.Offers
{
    using Microsoft.Store.PartnerCenter.Models;

    public enum BillingType { None, Usage, License }

    public class Product { public string Id { get; set; } public string Name { get; set; } public string Unit { get; set; } }
    public class OfferCategory { public string Id { get; set; } public string Name { get; set; } public int Rank { get; set; } public string Locale { get; set; } public string Country { get; set; } }
    public class OfferLinks { public Link LearnMore { get; set; } }

    public class Offer
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int MinimumQuantity { get; set; }
        public int MaximumQuantity { get; set; }
        public int Rank { get; set; }
        public Uri Uri { get; set; }
        public string Locale { get; set; }
        public string Country { get; set; }
        public OfferCategory Category { get; set; }
        public IEnumerable<string> PrerequisiteOffers { get; set; }
        public bool IsAddOn { get; set; }
        public bool IsAvailableForPurchase { get; set; }
        public BillingType Billing { get; set; }
        public bool IsAutoRenewable { get; set; }
        public Product Product { get; set; }
        public string UnitType { get; set; }
        public IEnumerable<string> UpgradeTargetOffers { get; set; }
        public OfferLinks Links { get; set; }
    }
}

namespace Microsoft.Store.PartnerCenter.Models.Orders
{
    public class OrderLineItem
    {
        public int LineItemNumber { get; set; }
        public string OfferId { get; set; }
        public string SubscriptionId { get; set; }
        public string ParentSubscriptionId { get; set; }
        public string FriendlyName { get; set; }
        public int Quantity { get; set; }
        public string PartnerIdOnRecord { get; set; }
    }

    public class Order
    {
        public string Id { get; set; }
        public string ReferenceCustomerId { get; set; }
        public IEnumerable<OrderLineItem> LineItems { get; set; }
        public DateTime? CreationDate { get; set; }
    }
}

namespace Microsoft.Store.PartnerCenter.Models.Subscriptions
{
    using Microsoft.Store.PartnerCenter.Models.Offers;

    public enum SubscriptionStatus { None, Active, Suspended, Deleted }
    public enum ContractType { Subscription, Product, ProductKey, RedemptionCode }
    public enum UpgradeType { None, UpgradeOnly, UpgradeWithLicenseTransfer }
    public enum UpgradeErrorCode { Other, SubscriptionNotActive, DelegatedAdminAccessRequired, SubscriptionNotProvisioned, SubscriptionTargetOfferNotFound }

    public class Subscription
    {
        public string Id { get; set; }
        public string OfferId { get; set; }
        public string OfferName { get; set; }
        public string FriendlyName { get; set; }
        public int Quantity { get; set; }
        public string UnitType { get; set; }
        public string ParentSubscriptionId { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime EffectiveStartDate { get; set; }
        public DateTime CommitmentEndDate { get; set; }
        public SubscriptionStatus Status { get; set; }
        public bool AutoRenewEnabled { get; set; }
        public BillingType BillingType { get; set; }
        public string PartnerId { get; set; }
        public ContractType ContractType { get; set; }
        public string OrderId { get; set; }
    }

    public class UpgradeError
    {
        public UpgradeErrorCode Code { get; set; }
        public string Description { get; set; }
        public string AdditionalDetails { get; set; }
    }

    public class Upgrade
    {
        public Offer TargetOffer { get; set; }
        public UpgradeType UpgradeType { get; set; }
        public bool IsEligible { get; set; }
        public int Quantity { get; set; }
        public IEnumerable<UpgradeError> UpgradeErrors { get; set; }
    }

    public class UpgradeResult
    {
        public string SourceSubscriptionId { get; set; }
        public string TargetSubscriptionId { get; set; }
        public UpgradeType UpgradeType { get; set; }
        public string Status { get; set; }
        public IEnumerable<UpgradeError> UpgradeErrors { get; set; }
    }
}

namespace Microsoft.Store.PartnerCenter.Models.Licenses
{
    public class ProductSku { public string Id { get; set; } public string Name { get; set; } public string SkuPartNumber { get; set; } public string TargetType { get; set; } }

    public class ServicePlan
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string ServiceName { get; set; }
        public string CapabilityStatus { get; set; }
        public string TargetType { get; set; }
    }

    public class License { public ProductSku ProductSku { get; set; } public IEnumerable<ServicePlan> ServicePlans { get; set; } = new List<ServicePlan>(); }

    public class SubscribedSku
    {
        public ProductSku ProductSku { get; set; }
        public IEnumerable<ServicePlan> ServicePlans { get; set; } = new List<ServicePlan>();
        public int AvailableUnits { get; set; }
        public int ActiveUnits { get; set; }
        public int ConsumedUnits { get; set; }
        public int SuspendedUnits { get; set; }
        public int TotalUnits { get; set; }
        public int WarningUnits { get; set; }
        public string CapabilityStatus { get; set; }
    }

    public class LicenseAssignment { public IEnumerable<string> ExcludedPlans { get; set; } public string SkuId { get; set; } }

    public class LicenseUpdate
    {
        public IEnumerable<LicenseAssignment> LicensesToAssign { get; set; }
        public IEnumerable<string> LicensesToRemove { get; set; }
    }
}

namespace Microsoft.Store.PartnerCenter.Models.Analytics
{
    public class CustomerLicensesUsageInsights
    {
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string WorkloadCode { get; set; }
        public string WorkloadName { get; set; }
        public long LicensesActive { get; set; }
        public long LicensesQualified { get; set; }
    }

    public class CustomerLicensesDeploymentInsights
    {
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public long LicensesDeployed { get; set; }
        public long LicensesSold { get; set; }
        public double DeploymentPercent { get; set; }
    }
}

namespace Microsoft.Store.PartnerCenter.Models.RateCards
{
    public class AzureMeter
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public IDictionary<decimal, decimal> Rates { get; set; } = new Dictionary<decimal, decimal>();
        public IEnumerable<string> Tags { get; set; } = new List<string>();
        public string Category { get; set; }
        public string Subcategory { get; set; }
        public string Region { get; set; }
        public string Unit { get; set; }
        public decimal IncludedQuantity { get; set; }
        public DateTime EffectiveDate { get; set; }
    }

    public class AzureRateCard
    {
        public string Currency { get; set; }
        public bool IsTaxIncluded { get; set; }
        public string Locale { get; set; }
        public IEnumerable<AzureMeter> Meters { get; set; } = new List<AzureMeter>();
    }
}

namespace Microsoft.Store.PartnerCenter.Models.Utilizations
{
    public enum AzureUtilizationGranularity { Daily, Hourly }

    public class AzureResource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Subcategory { get; set; }
        public string Region { get; set; }
    }

    public class AzureInstanceData
    {
        public Uri ResourceUri { get; set; }
        public string Location { get; set; }
        public string PartNumber { get; set; }
        public string OrderNumber { get; set; }
        public IDictionary<string, string> Tags { get; set; }
        public IDictionary<string, string> AdditionalInfo { get; set; }
    }

    public class AzureUtilizationRecord
    {
        public DateTimeOffset UsageStartTime { get; set; }
        public DateTimeOffset UsageEndTime { get; set; }
        public AzureResource Resource { get; set; }
        public decimal Quantity { get; set; }
        public string Unit { get; set; }
        public IDictionary<string, string> InfoFields { get; set; }
        public AzureInstanceData InstanceData { get; set; }
    }
}

namespace Microsoft.Store.PartnerCenter.Models.Invoices { internal static class NamespaceMarker { } }
namespace Microsoft.Store.PartnerCenter.RequestContext { internal static class NamespaceMarker { } }
