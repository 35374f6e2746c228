/*
 * Converts between the Partner Center SDK models and this application's Csp* input and output
 * models, in both directions. Outbound methods take SDK customers, subscriptions, offers,
 * upgrades, licenses, orders and analytics rows and build output objects, mostly by copying
 * properties one for one, with SDK enums turned into their names through ToString. Inbound methods
 * rebuild SDK Customer, Order, Upgrade, Offer and LicenseUpdate objects from request models, and
 * their string-to-enum helpers fall back to None for text they do not match. Nested parts are
 * built bottom-up by private helpers: an address goes into a billing profile, which goes into a
 * customer, and a link goes into offer links, which go into an offer. Some steps hand the copying
 * to DataMapper.Map, offer mapping awaits a logo lookup, and two methods return fixed sample rows
 * instead of mapping their input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelbeLix.Csp.Common.Models;
using SelbeLix.Csp.Persistence.Sql.Data;
using SelbeLix.Csp.Provider.Api;
using SelbeLix.Csp.Provider.Logo;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;

using Microsoft.Store.PartnerCenter.Models;
using Microsoft.Store.PartnerCenter.Models.Analytics;
using Microsoft.Store.PartnerCenter.Models.Customers;
using Microsoft.Store.PartnerCenter.Models.Invoices;
using Microsoft.Store.PartnerCenter.Models.Licenses;
using Microsoft.Store.PartnerCenter.Models.Offers;
using Microsoft.Store.PartnerCenter.Models.Orders;
using Microsoft.Store.PartnerCenter.Models.Query;
using Microsoft.Store.PartnerCenter.Models.Subscriptions;
using Microsoft.Store.PartnerCenter.Models.Users;

namespace SelbeLix.Csp.Provider.PartnerCenter
{
    /// <summary>
    /// Holds no fields, so each method's result depends only on its arguments and on the helpers it
    /// calls; no call needs another to have run first.
    /// </summary>
    public static class ManagedApiModelHelper
    {
        #region Customers

        /// <summary>
        /// Gets the CSP customer out from the managed API models and converts it to our customer model
        /// </summary>
        /// <param name="customer">Instance of customer</param>
        /// <returns>Instance of <see cref="CspCustomerOut"/></returns>
        internal static CspCustomerOut GetCspCustomerOutFromCustomer(Microsoft.Store.PartnerCenter.Models.Customers.Customer customer)
        {
            // Requires the customer, its BillingProfile, that profile's DefaultAddress and its
            // CompanyProfile to be non-null, because the helpers read their properties without
            // checks; a missing one raises NullReferenceException rather than giving a partial
            // result.
            CspBillingProfileOut billingProfileOut = GetCspBillingProfileOutFromCustomerBillingProfile(customer.BillingProfile);
            CspCompanyProfileOut companyProfilOut = GetCspCompanyProfileOutFromCustomerCompanyProfile(customer.CompanyProfile);
            // Unlike the two profiles above, the credentials may come back null (see
            // GetUserCredentialsOutFromCustomer), so UserCredentials on the result can be null
            // even when every other part is filled.
            CspUserCredentials cspUserCredentialsOut = GetUserCredentialsOutFromCustomer(customer);

            // The relationship enum is stored by its name text, so consumers compare strings
            // rather than SDK enum values.
            string relationshipToPartner = customer.RelationshipToPartner.ToString();
            var cspCustomerOut = new CspCustomerOut
            {
                Id = customer.Id,
                CommerceId = customer.CommerceId,
                AssociatedPartnerId = customer.AssociatedPartnerId,
                AllowedDelegatedAccess = customer.AllowDelegatedAccess,
                RelationshipToPartner = relationshipToPartner,
                BillingProfile = billingProfileOut,
                CompanyProfile = companyProfilOut,
                UserCredentials = cspUserCredentialsOut
            };

            return cspCustomerOut;
        }

        /// <summary>
        /// Gets the user credentials out from customer.
        /// </summary>
        /// <param name="customer">The customer.</param>
        /// <returns></returns>
        internal static CspUserCredentials GetUserCredentialsOutFromCustomer(Customer customer)
        {
            // Returns null when the customer, its company profile or its user credentials are
            // missing.
            if (customer?.CompanyProfile == null || customer.UserCredentials == null)
            {
                // GetCspCustomerOutFromCustomer and GetCspCustomerInFromCustomer put this null
                // straight into their UserCredentials property.
                return null;
            }

            // The sign-in name joins the credential's user name and the company domain with "@".
            // For example, UserName "u1" and Domain "d1" give "u1@d1". String concatenation treats
            // a null part as empty, so a null Domain yields "u1@".
            return new CspUserCredentials
            {
                UserName = customer.UserCredentials.UserName + "@" + customer.CompanyProfile.Domain,
                Password = customer.UserCredentials.Password
            };
        }

        /// <summary>
        /// Gets the CSP customer out from the managed API models and converts it to our customer model
        /// </summary>
        /// <param name="customer"></param>
        /// <returns></returns>
        internal static CspCustomerOut GetCspCustomerOutForExistingCustomer(Microsoft.Store.PartnerCenter.Models.Customers.Customer customer)
        {
            // Uses the same mapping as GetCspCustomerOutFromCustomer but skips the credentials
            // step, so the result's UserCredentials stays at its default. The same non-null
            // preconditions on the billing profile, its address and the company profile still
            // apply.
            CspBillingProfileOut billingProfileOut = GetCspBillingProfileOutFromCustomerBillingProfile(customer.BillingProfile);
            CspCompanyProfileOut companyProfilOut = GetCspCompanyProfileOutFromCustomerCompanyProfile(customer.CompanyProfile);

            string relationshipToPartner = customer.RelationshipToPartner.ToString();
            var cspCustomerOut = new CspCustomerOut
            {
                Id = customer.Id,
                CommerceId = customer.CommerceId,
                AssociatedPartnerId = customer.AssociatedPartnerId,
                AllowedDelegatedAccess = customer.AllowDelegatedAccess,
                RelationshipToPartner = relationshipToPartner,
                BillingProfile = billingProfileOut,
                CompanyProfile = companyProfilOut
            };

            return cspCustomerOut;
        }

        /// <summary>
        /// Gets the CSP Billing Profile out from the managed API models and converts it to our Billing Profile model
        /// </summary>
        ///<param name="customerBillingProfile"></param>
        /// <returns>Instance of <see cref="CspBillingProfileOut"/></returns>
        private static CspBillingProfileOut GetCspBillingProfileOutFromCustomerBillingProfile(CustomerBillingProfile customerBillingProfile)
        {
            // The address helper reads DefaultAddress without a check, so a billing profile with
            // no default address fails here; GetCspCustomerProfileOutFromCustomer is the variant
            // that tolerates a missing address.
            CspAddressOut cspAddressOut = GetCspAddressOutFromAddress(customerBillingProfile.DefaultAddress);

            var cspBillingProfileOut = new CspBillingProfileOut()
            {
                CompanyName = customerBillingProfile.CompanyName,
                DefaultAddress = cspAddressOut,
                Language = customerBillingProfile.Language,
                Culture = customerBillingProfile.Culture,
                Email = customerBillingProfile.Email,
                FirstName = customerBillingProfile.FirstName,
                LastName = customerBillingProfile.LastName
            };

            return cspBillingProfileOut;
        }

        /// <summary>
        /// Gets the CSP Address out from the managed API models and converts it to our Address model 
        /// </summary>
        ///<param name="address"></param>
        /// <returns>Instance of <see cref="CspAddressOut"/></returns>
        private static CspAddressOut GetCspAddressOutFromAddress(Address address)
        {
            // Copies the SDK address field for field with no trimming or validation, so empty or
            // null parts pass through unchanged.
            var cspAddressOut = new CspAddressOut()
            {
                AddressLine1 = address.AddressLine1,
                AddressLine2 = address.AddressLine2,
                City = address.City,
                Region = address.Region,
                State = address.State,
                PostalCode = address.PostalCode,
                Country = address.Country,
                PhoneNumber = address.PhoneNumber,
                FirstName = address.FirstName,
                LastName = address.LastName,
            };

            return cspAddressOut;
        }

        /// <summary>
        /// Gets the CSP Company Profile out from the managed API models and converts it to our Company Profile model
        /// </summary>
        /// <param name="customerCompanyProfile"></param>
        /// <returns>Instance of <see cref="CspCompanyProfileOut"/></returns>
        private static CspCompanyProfileOut GetCspCompanyProfileOutFromCustomerCompanyProfile(Microsoft.Store.PartnerCenter.Models.Customers.CustomerCompanyProfile customerCompanyProfile)
        {
            // Carries only the name, tenant id and domain from the SDK company profile.
            var cspCompanyProfileOut = new CspCompanyProfileOut()
            {
                CompanyName = customerCompanyProfile.CompanyName,
                TenantId = customerCompanyProfile.TenantId,
                Domain = customerCompanyProfile.Domain
            };

            return cspCompanyProfileOut;
        }

        #endregion

        #region Subscriptions

        /// <summary>
        /// Gets the CSP subscription.
        /// </summary>
        /// <param name="subscription">The subscription.</param>
        /// <param name="wapSubscriptionId">The wap subscription identifier.</param>
        /// <returns></returns>
        internal static CspSubscriptionOut GetCspSubscription(Subscription subscription, string wapSubscriptionId = null)
        {
            // The three SDK enums are converted to their names so the output model holds plain
            // strings. GetCspAddonSubscription repeats this same set of fields, so a field added
            // here has to be added there too.
            string billingType = subscription.BillingType.ToString();
            string status = subscription.Status.ToString();
            string contractType = subscription.ContractType.ToString();

            // wapSubscriptionId is optional and defaults to null, so callers that pass no WAP id
            // get a null WapSubscriptionId on the result.
            var cspSubscriptionOut = new CspSubscriptionOut
            {
                Id = subscription.Id,
                PartnerId = subscription.PartnerId,
                OfferId = subscription.OfferId,
                OrderId = subscription.OrderId,
                ParentSubscriptionId = subscription.ParentSubscriptionId,
                BillingType = billingType,
                UnitType = subscription.UnitType,
                Quantity = subscription.Quantity,
                Status = status,
                FriendlyName = subscription.FriendlyName,
                AutoRenewEnabled = subscription.AutoRenewEnabled,
                CommitmentEndDate = subscription.CommitmentEndDate,
                ContractType = contractType,
                CreationDate = subscription.CreationDate,
                EffectiveStartDate = subscription.EffectiveStartDate,
                OfferName = subscription.OfferName,
                WapSubscriptionId = wapSubscriptionId
            };

            return cspSubscriptionOut;
        }
        #endregion

        #region CustomerProfiles

        /// <summary>
        /// Gets the list of CSP customer profiles out from customers collection.
        /// </summary>
        /// <param name="customers"></param>
        /// <returns></returns>
        internal static List<CspCustomerProfileOut> GetCspCustomerProfilesOutFromCustomers(SeekBasedResourceCollection<Microsoft.Store.PartnerCenter.Models.Customers.Customer> customers)
        {
            // The list is created before any checks, so a null collection or null Items gives an
            // empty list rather than null.
            var profiles = new List<CspCustomerProfileOut>();

            if (customers != null)
            {
                // The lifted comparison is false only when Items is null, because null >= 0
                // evaluates to false. Any non-null Items passes, including an empty one whose
                // Count is 0, so this test works purely as a null check.
                if (customers.Items?.Count() >= 0)
                {
                    foreach (var customer in customers.Items)
                    {
                        // Each customer goes through GetCspCustomerProfileOutFromCustomer, so a
                        // single customer with a null CompanyProfile stops the whole page with an
                        // exception.
                        profiles.Add(GetCspCustomerProfileOutFromCustomer(customer));
                    }
                }
            }

            return profiles;
        }

        /// <summary>
        /// Gets the CSP customer profile out from a managed API customer model.
        /// </summary>
        /// <param name="customer"></param>
        /// <returns></returns>
        internal static CspCustomerProfileOut GetCspCustomerProfileOutFromCustomer(Microsoft.Store.PartnerCenter.Models.Customers.Customer customer)
        {
            // CompanyProfile is read without a check and must be present; the billing details
            // below are optional.
            var customerProfile = new CspCustomerProfileOut
            {
                AllowDelegatedAccess = customer.AllowDelegatedAccess,
                AssociatedPartnerId = customer.AssociatedPartnerId,
                CommerceId = customer.CommerceId,
                Id = customer.Id,
                CompanyName = customer.CompanyProfile.CompanyName,
                Domain = customer.CompanyProfile.Domain,
                TenantId = customer.CompanyProfile.TenantId,
            };

            // A customer without a billing profile keeps the name, email, language, culture and
            // address fields at their defaults instead of failing, unlike
            // GetCspCustomerOutFromCustomer.
            if (customer.BillingProfile != null)
            {
                customerProfile.FirstName = customer.BillingProfile.FirstName;
                customerProfile.LastName = customer.BillingProfile.LastName;
                customerProfile.Email = customer.BillingProfile.Email;
                customerProfile.Language = customer.BillingProfile.Language;
                customerProfile.Culture = customer.BillingProfile.Culture;

                // The address block is copied only when it is present. With a billing profile but
                // no address, the contact fields are set and the address fields stay at their
                // defaults.
                if (customer.BillingProfile.DefaultAddress != null)
                {
                    customerProfile.AddressLine1 = customer.BillingProfile.DefaultAddress.AddressLine1;
                    customerProfile.AddressLine2 = customer.BillingProfile.DefaultAddress.AddressLine2;
                    customerProfile.City = customer.BillingProfile.DefaultAddress.City;
                    customerProfile.Region = customer.BillingProfile.DefaultAddress.Region;
                    customerProfile.State = customer.BillingProfile.DefaultAddress.State;
                    customerProfile.PostalCode = customer.BillingProfile.DefaultAddress.PostalCode;
                    customerProfile.Country = customer.BillingProfile.DefaultAddress.Country;
                    customerProfile.PhoneNumber = customer.BillingProfile.DefaultAddress.PhoneNumber;
                }
            }

            return customerProfile;
        }

        #endregion

        #region Add-On Subscriptions

        /// <summary>
        /// Gets the CSP subscription add on.
        /// </summary>
        /// <param name="wapSubscriptionId">The wap subscription identifier.</param>
        /// <param name="subscription">The subscription.</param>
        /// <returns></returns>
        internal static CspAddonSubscriptionOut GetCspAddonSubscription(string wapSubscriptionId, Subscription subscription)
        {
            // Maps the same subscription fields as GetCspSubscription and adds a purchase status.
            // Here wapSubscriptionId is required and comes first, which is the reverse of
            // GetCspSubscription's parameter order.
            string billingType = subscription.BillingType.ToString();
            string status = subscription.Status.ToString();
            string contractType = subscription.ContractType.ToString();

            // AddOnPurchaseStatus repeats the subscription's Id and FriendlyName and sets
            // IsAddOnPurchased to true whatever the subscription's Status is.
            return new CspAddonSubscriptionOut
            {
                Id = subscription.Id,
                PartnerId = subscription.PartnerId,
                OfferId = subscription.OfferId,
                OrderId = subscription.OrderId,
                ParentSubscriptionId = subscription.ParentSubscriptionId,
                BillingType = billingType,
                UnitType = subscription.UnitType,
                Quantity = subscription.Quantity,
                Status = status,
                FriendlyName = subscription.FriendlyName,
                AutoRenewEnabled = subscription.AutoRenewEnabled,
                CommitmentEndDate = subscription.CommitmentEndDate,
                ContractType = contractType,
                CreationDate = subscription.CreationDate,
                EffectiveStartDate = subscription.EffectiveStartDate,
                OfferName = subscription.OfferName,
                WapSubscriptionId = wapSubscriptionId,
                AddOnPurchaseStatus = new CspAddOnPurchaseStatus { Id = subscription.Id, IsAddOnPurchased = true, FriendlyName = subscription.FriendlyName }
            };
        }
        #endregion
        /// <summary>
        /// Maps an SDK offer to CspOfferOut; offersList is handed only to the logo lookup and may
        /// be null. Category, Product, Uri and Links (including Links.LearnMore) must all be
        /// non-null, since each is read without a check.
        /// </summary>
        public static async Task<CspOfferOut> MapToCspOfferOut(CspSettings cspSettings, Offer offer, ICspServiceProvider cspProvider, List<Offer> offersList = null)
        {
            // The billing enum is stored by its name, the reverse of GetBillingTypeFromString.
            var billing = offer.Billing.ToString();
            var cspOfferCategoryOut = GetCspOfferCategoryOutFromOfferCategory(offer.Category);
            // A null or empty prerequisite list or upgrade-target list becomes a new empty list,
            // so the output never carries null for either.
            var prerequisiteOffers = !offer.PrerequisiteOffers.IsNullOrEmpty() ? offer.PrerequisiteOffers.ToList() : new List<string>();
            var cspProductOut = GetCspProductOutFromProduct(offer.Product);
            var upgradeTargetOffers = !offer.UpgradeTargetOffers.IsNullOrEmpty() ? offer.UpgradeTargetOffers.ToList() : new List<string>();
            // Uri.ToString returns the canonical, unescaped form of the address, which can differ
            // from the string the SDK originally received.
            var uri = offer.Uri.ToString();
            var cspOfferLinks = GetCspOfferLinksOutFromOfferLinks(offer.Links);

            // A new logo indexer is created from cspSettings on every call. The awaited lookup is
            // the only asynchronous step, so the method completes once the logo URI is resolved.
            var cspOfferIndexer = new CspOffersLogoIndexer(cspSettings);
            var thumbnailImageUri = await cspOfferIndexer.GetOfferLogoUriAsync(offer, cspProvider, offersList);

            var cspOfferOut = new CspOfferOut
            {
                Billing = billing,
                Category = cspOfferCategoryOut,
                Country = offer.Country,
                Description = offer.Description,
                Id = offer.Id,
                IsAddOn = offer.IsAddOn,
                IsAutoRenewable = offer.IsAutoRenewable,
                IsAvailableForPurchase = offer.IsAvailableForPurchase,
                Locale = offer.Locale,
                MaximumQuantity = offer.MaximumQuantity,
                MinimumQuantity = offer.MinimumQuantity,
                Name = offer.Name,
                PrerequisiteOffers = prerequisiteOffers,
                Product = cspProductOut,
                Rank = offer.Rank,
                UnitType = offer.UnitType,
                UpgradeTargetOffers = upgradeTargetOffers,
                Uri = uri,
                Links = cspOfferLinks,
                ThumbnailImageUri = thumbnailImageUri
            };

            return cspOfferOut;
        }

        /// <summary>
        /// Copies the id, name and unit; a null product throws when its properties are read.
        /// </summary>
        private static CspProductOut GetCspProductOutFromProduct(Microsoft.Store.PartnerCenter.Models.Offers.Product product)
        {
            return new CspProductOut
            {
                Id = product.Id,
                Name = product.Name,
                Unit = product.Unit
            };
        }

        /// <summary>
        /// Copies the category fields one for one; GetOfferCategoryFromCspOfferCategoryIn does the
        /// inbound direction.
        /// </summary>
        private static CspOfferCategoryOut GetCspOfferCategoryOutFromOfferCategory(OfferCategory offerCategory)
        {
            return new CspOfferCategoryOut
            {
                Country = offerCategory.Country,
                Id = offerCategory.Id,
                Name = offerCategory.Name,
                Locale = offerCategory.Locale,
                Rank = offerCategory.Rank
            };
        }

        /// <summary>
        /// Only the LearnMore link is mapped; both offerLinks and its LearnMore must be non-null.
        /// </summary>
        private static CspOfferLinksOut GetCspOfferLinksOutFromOfferLinks(OfferLinks offerLinks)
        {
            var cspLinkOut = GetCspLinkOutFromLink(offerLinks.LearnMore);

            return new CspOfferLinksOut
            {
                LearnMore = cspLinkOut
            };
        }

        private static CspLinkOut GetCspLinkOutFromLink(Link link)
        {
            // A missing URI becomes an empty string instead of null, so readers of CspLinkOut.Uri
            // do not need a null check.
            var uri = link.Uri != null ? link.Uri.ToString() : string.Empty;
            var headers = new List<KeyValuePair<string, string>>();
            // Headers are copied pair by pair into a new list. Null or empty headers leave the
            // empty list created above in place, so Headers on the result is never null.
            if (!link.Headers.IsNullOrEmpty())
            {
                headers = link.Headers.Select(header => new KeyValuePair<string, string>(header.Key, header.Value)).ToList();
            }

            return new CspLinkOut
            {
                Uri = uri,
                Method = link.Method,
                Headers = headers
            };
        }

        /// <summary>
        /// Maps an SDK upgrade. The target offer goes through MapToCspOfferOut without an offers
        /// list, so its logo lookup receives null for that argument.
        /// </summary>
        internal static async Task<CspUpgradeOut> MapToCspUpgradeOut(CspSettings cspSettings, Upgrade upgrade, ICspServiceProvider cspProvider)
        {
            var cspUpgradeErrorOutList = GetCspUpgradeErrorsListOut(upgrade);
            // TargetOffer must be non-null, because MapToCspOfferOut reads its properties
            // directly; the error list is built before this await.
            var targetOffer = await MapToCspOfferOut(cspSettings, upgrade.TargetOffer, cspProvider);

            var upgradeType = upgrade.UpgradeType.ToString();
            var cspUpgradeOut = new CspUpgradeOut
            {
                IsEligible = upgrade.IsEligible,
                Quantity = upgrade.Quantity,
                TargetOffer = targetOffer,
                UpgradeErrors = cspUpgradeErrorOutList,
                UpgradeType = upgradeType
            };

            return cspUpgradeOut;
        }

        private static List<CspUpgradeErrorOut> GetCspUpgradeErrorsListOut(Upgrade upgrade)
        {
            // Null or empty errors give an empty list, so UpgradeErrors on the output is never
            // null.
            if (upgrade.UpgradeErrors.IsNullOrEmpty())
            {
                return new List<CspUpgradeErrorOut>();
            }
            // Errors are mapped in their original order through the method group
            // MapCspUpgradeError.
            return upgrade.UpgradeErrors.Select(MapCspUpgradeError).ToList();
        }

        private static CspUpgradeErrorOut MapCspUpgradeError(UpgradeError upgradeError)
        {
            // The error code enum is stored by its name, like the other SDK enums in this class.
            var code = upgradeError.Code.ToString();
            var cspUpgradeErrorOut = new CspUpgradeErrorOut
            {
                Code = code,
                Description = upgradeError.Description,
                AdditionalDetails = upgradeError.AdditionalDetails
            };
            return cspUpgradeErrorOut;
        }

        /// <summary>
        /// items must be non-null for the foreach. The output has one CspLicenseOut per license, in
        /// input order, and each license's ProductSku and ServicePlans are mapped by the helpers
        /// below.
        /// </summary>
        internal static List<CspLicenseOut> GetCspLicenseOutFromLicense(IEnumerable<Microsoft.Store.PartnerCenter.Models.Licenses.License> items)
        {
            var cspLicenseOutList = new List<CspLicenseOut>();
            foreach (var license in items)
            {
                var cspLicenseOut = new CspLicenseOut
                {
                    ProductSku = GetProductSkuOut(license.ProductSku),
                    ServicePlans = GetServicePlansOutFromServicePlans(license.ServicePlans)
                };

                cspLicenseOutList.Add(cspLicenseOut);
            }

            return cspLicenseOutList;
        }

        /// <summary>
        /// Checks for available licenses of the customer
        /// </summary>
        /// <param name="assignedLicenses">List of licenses that are currently assigned.</param>
        /// <param name="licenses">List of licenses that are available.</param>
        public static List<ProductSkuOut> AvailableLicenseOfCustomer(IEnumerable<ProductSkuOut> assignedLicenses, IEnumerable<ProductSkuOut> licenses)
        {
            // Returns each license whose Id does not appear in assignedLicenses, keeping input
            // order and any duplicates in licenses. For example, licenses with Ids A, B and C
            // against an assigned Id B give A and C. Each candidate rescans assignedLicenses with
            // Any, so the cost grows with the product of the two list sizes.
            var availableLicenseOut = new List<ProductSkuOut>();

            foreach (var license in licenses)
            {
                if (!assignedLicenses.Any(al => al.Id == license.Id))
                {
                    availableLicenseOut.Add(license);
                }
            }
            return availableLicenseOut;
        }

        /// <summary>
        /// servicePlans must be non-null; there is one output per plan, in input order, with each
        /// field copied unchanged.
        /// </summary>
        private static List<CspServicePlanOut> GetServicePlansOutFromServicePlans(IEnumerable<ServicePlan> servicePlans)
        {
            var servicePlansOutList = new List<CspServicePlanOut>();
            foreach (var servicePlan in servicePlans)
            {
                var servicePlanOut = new CspServicePlanOut
                {
                    Id = servicePlan.Id,
                    CapabilityStatus = servicePlan.CapabilityStatus,
                    DisplayName = servicePlan.DisplayName,
                    ServiceName = servicePlan.ServiceName,
                    TargetType = servicePlan.TargetType
                };

                servicePlansOutList.Add(servicePlanOut);
            }

            return servicePlansOutList;
        }

        /// <summary>
        /// DataMapper.Map fills a freshly created ProductSkuOut from the SDK SKU, so the result is
        /// always a new object even if the mapping sets nothing.
        /// </summary>
        private static ProductSkuOut GetProductSkuOut(ProductSku productSku)
        {
            var productSkuOut = new ProductSkuOut();
            DataMapper.Map<ProductSku, ProductSkuOut>(productSku, productSkuOut);
            return productSkuOut;
        }

        /// <summary>
        /// Builds a new SDK Customer holding only the company and billing profiles; Id and the
        /// other Customer properties stay at their defaults.
        /// </summary>
        internal static Microsoft.Store.PartnerCenter.Models.Customers.Customer GetCustomerFromCspCustomerIn(CspCustomerIn cspCustomerIn)
        {
            var customerCompanyProfile = GetCompanyProfile(cspCustomerIn);
            var customerBillingProfile = GetBillingProfile(cspCustomerIn);

            var customer = new Microsoft.Store.PartnerCenter.Models.Customers.Customer
            {
                CompanyProfile = customerCompanyProfile,
                BillingProfile = customerBillingProfile,
            };

            return customer;
        }

        private static CustomerCompanyProfile GetCompanyProfile(CspCustomerIn companyProfileIn)
        {
            // Only CompanyName and Domain are taken from the input; the TenantId on CspCustomerIn
            // is not copied into this profile.
            var companyProfile = new CustomerCompanyProfile()
            {
                CompanyName = companyProfileIn.CompanyName,
                Domain = companyProfileIn.Domain,
            };

            return companyProfile;
        }

        private static CustomerBillingProfile GetBillingProfile(CspCustomerIn cspBillingProfileIn)
        {
            // The same flat CspCustomerIn supplies both the billing profile fields and, through
            // GetAddressFromCspAddressIn, the default address.
            var defaultAddress = GetAddressFromCspAddressIn(cspBillingProfileIn);
            var customerBillingProfile = new Microsoft.Store.PartnerCenter.Models.Customers.CustomerBillingProfile()
            {
                CompanyName = cspBillingProfileIn.CompanyName,
                DefaultAddress = defaultAddress,
                Language = cspBillingProfileIn.Language,
                Culture = cspBillingProfileIn.Culture,
                Email = cspBillingProfileIn.Email,
                FirstName = cspBillingProfileIn.FirstName,
                LastName = cspBillingProfileIn.LastName
            };

            return customerBillingProfile;
        }

        private static Microsoft.Store.PartnerCenter.Models.Address GetAddressFromCspAddressIn(CspCustomerIn addressIn)
        {
            // The address starts empty and is filled by DataMapper.Map from the flat customer
            // input.
            var addressOut = new Microsoft.Store.PartnerCenter.Models.Address();
            DataMapper.Map<CspCustomerIn, Microsoft.Store.PartnerCenter.Models.Address>(addressIn, addressOut);
            return addressOut;
        }

        #region Orders

        internal static Order GetOrderFromCspOrderIn(CspOrderIn cspOrderIn)
        {
            // Add-on orders carry ParentSubscriptionId on every line. Other orders get the empty
            // string rather than null, so IsAddOn false with a ParentSubscriptionId of "p1" still
            // sends "".
            string parentSubscriptionId = cspOrderIn.IsAddOn ? cspOrderIn.ParentSubscriptionId : string.Empty;

            var orderItems = new List<OrderLineItem>();
            // LineItems must be non-null. Lines keep their order, and every line receives the same
            // parent subscription id.
            foreach (CspOrderLineItemIn cspOrderLine in cspOrderIn.LineItems)
            {
                orderItems.Add(GetOrderLineItemFromCspOrderLineItemIn(cspOrderLine, parentSubscriptionId));
            }

            // Only the reference customer id and the line items are set; Id, CreationDate and the
            // other Order properties stay at their defaults.
            var order = new Order
            {
                ReferenceCustomerId = cspOrderIn.ReferenceCustomerId,
                LineItems = orderItems
            };

            return order;
        }

        private static OrderLineItem GetOrderLineItemFromCspOrderLineItemIn(CspOrderLineItemIn cspOrderLineItemIn, string parentSubscriptionId)
        {
            // LineItemNumber is taken as given and not renumbered, so gaps or repeats in the input
            // reach the SDK order unchanged.
            var lineItem = new OrderLineItem
            {
                LineItemNumber = cspOrderLineItemIn.LineItemNumber,
                OfferId = cspOrderLineItemIn.OfferId,
                FriendlyName = cspOrderLineItemIn.FriendlyName,
                Quantity = cspOrderLineItemIn.Quantity,
                PartnerIdOnRecord = cspOrderLineItemIn.PartnerIdOnRecord,
                ParentSubscriptionId = parentSubscriptionId
            };

            return lineItem;
        }
        #endregion

        #region Order Out

        internal static CspOrderOut GetCspOrderOutFromOrder(Order order)
        {
            // Null or empty line items give an empty list, so the output's LineItems is never
            // null.
            var cspLineitems = !order.LineItems.IsNullOrEmpty() ?
                                    order.LineItems.Select(GetCspOrderLineItemOutFromOrderLineItem).ToList() : new List<CspOrderLineItemOut>();

            var cspOrder = new CspOrderOut
            {
                Id = order.Id,
                ReferenceCustomerId = order.ReferenceCustomerId,
                LineItems = cspLineitems,
                CreationDate = order.CreationDate
            };

            return cspOrder;
        }

        private static CspOrderLineItemOut GetCspOrderLineItemOutFromOrderLineItem(OrderLineItem orderLineItem)
        {
            // Only the line number, friendly name and quantity are carried over; the offer id and
            // parent subscription id of the SDK line item are not in the output.
            return new CspOrderLineItemOut
            {
                LineItemNumber = orderLineItem.LineItemNumber,
                FriendlyName = orderLineItem.FriendlyName,
                Quantity = orderLineItem.Quantity
            };
        }
        #endregion


        #region Upgrade

        internal static Upgrade GetUpgradeFromCspUpgradeIn(CspUpgradeIn cspUpgradeIn)
        {
            // The target offer is rebuilt through GetOfferFromCspOfferIn, which constructs Uri
            // objects and throws UriFormatException for relative or malformed URI strings.
            var targetOffer = GetOfferFromCspOfferIn(cspUpgradeIn.TargetOffer);
            // Upgrade type text that does not match exactly maps to UpgradeType.None.
            var upgradeType = GetUpgradeTypeFromString(cspUpgradeIn.UpgradeType);
            // The Upgrade built here always has an empty, non-null error list.
            var upgradeErrors = new List<UpgradeError>();

            var upgrade = new Upgrade
            {
                IsEligible = cspUpgradeIn.IsEligible,
                Quantity = cspUpgradeIn.Quantity,
                TargetOffer = targetOffer,
                UpgradeType = upgradeType,
                UpgradeErrors = upgradeErrors
            };

            return upgrade;
        }
        #endregion

        #region Offers Conversion

        /// <summary>
        /// Gets the offer from CSP offer in.
        /// </summary>
        /// <param name="cspOfferIn">The CSP offer in.</param>
        /// <returns></returns>
        private static Offer GetOfferFromCspOfferIn(CspOfferIn cspOfferIn)
        {
            // Billing text that does not match exactly maps to BillingType.None.
            var billing = GetBillingTypeFromString(cspOfferIn.Billing);
            var offerCategory = GetOfferCategoryFromCspOfferCategoryIn(cspOfferIn.Category);
            // PrerequisiteOffers always starts as an empty list in the SDK offer built here.
            var prerequisiteOffers = new List<string>();
            var product = GetProductFromCspProductIn(cspOfferIn.Product);
            // new Uri needs an absolute, well-formed string: a null value throws
            // ArgumentNullException and a relative or malformed one throws UriFormatException.
            var uri = new Uri(cspOfferIn.Uri);
            var offerLinks = GetOfferLinksFromCspOfferLinksIn(cspOfferIn.Links);

            var offer = new Offer
            {
                Billing = billing,
                Category = offerCategory,
                Country = cspOfferIn.Country,
                Description = cspOfferIn.Description,
                Id = cspOfferIn.Id,
                IsAddOn = cspOfferIn.IsAddOn,
                IsAutoRenewable = cspOfferIn.IsAutoRenewable,
                IsAvailableForPurchase = cspOfferIn.IsAvailableForPurchase,
                Locale = cspOfferIn.Locale,
                MaximumQuantity = cspOfferIn.MaximumQuantity,
                MinimumQuantity = cspOfferIn.MinimumQuantity,
                Name = cspOfferIn.Name,
                PrerequisiteOffers = prerequisiteOffers,
                Product = product,
                Rank = cspOfferIn.Rank,
                UnitType = cspOfferIn.UnitType,
                Uri = uri,
                Links = offerLinks
            };
            return offer;
        }

        private static BillingType GetBillingTypeFromString(string billingType)
        {
            // Matching is exact and case-sensitive. "License" gives License, but "license", null
            // and any unknown text fall to the default and give None, the same result as "None"
            // itself.
            switch (billingType)
            {
                case "None":
                    return BillingType.None;
                case "Usage":
                    return BillingType.Usage;
                case "License":
                    return BillingType.License;
                default:
                    return BillingType.None;
            }
        }

        /// <summary>
        /// Copies the id, name and unit; a null cspProductIn throws when its properties are read.
        /// </summary>
        private static Product GetProductFromCspProductIn(CspProductIn cspProductIn)
        {
            var product = new Product
            {
                Id = cspProductIn.Id,
                Name = cspProductIn.Name,
                Unit = cspProductIn.Unit
            };

            return product;
        }

        private static OfferCategory GetOfferCategoryFromCspOfferCategoryIn(CspOfferCategoryIn cspOfferCategoryIn)
        {
            var offerCategory = new OfferCategory
            {
                Country = cspOfferCategoryIn.Country,
                Id = cspOfferCategoryIn.Id,
                Name = cspOfferCategoryIn.Name,
                Locale = cspOfferCategoryIn.Locale,
                Rank = cspOfferCategoryIn.Rank
            };

            return offerCategory;
        }
        #endregion

        #region Customer Users

        /// <summary>
        /// Gets the CSP customer user out.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="customerProfileId">The customer profile identifier.</param>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        internal static CspCustomerUserOut GetCspCustomerUserOut(string subscriptionId, string customerProfileId, Microsoft.Store.PartnerCenter.Models.Users.CustomerUser user)
        {
            // The constructor receives the SDK user and maps its fields. The object initializer
            // runs afterwards, so the two identifiers set here override anything the constructor
            // assigned to them.
            var cspCustomerUserOut = new CspCustomerUserOut(user)
            {
                SubscriptionId = subscriptionId,
                CustomerProfileId = customerProfileId
            };

            return cspCustomerUserOut;
        }
        #endregion

        /// <summary>
        /// Gets the CSP license sku from license.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        internal static List<CspLicenseSkuOut> GetCspLicenseSkuFromLicense(IEnumerable<SubscribedSku> items)
        {
            // Works like GetCspLicenseOutFromLicense and also copies the unit counts and
            // capability status as they are; no totals are derived here. items and each license's
            // ServicePlans must be non-null.
            var cspLicenseOutList = new List<CspLicenseSkuOut>();
            foreach (var license in items)
            {
                var cspLicenseOut = new CspLicenseSkuOut
                {
                    ProductSku = GetProductSkuOut(license.ProductSku),
                    ServicePlans = GetServicePlansOutFromServicePlans(license.ServicePlans),
                    ActiveUnits = license.ActiveUnits,
                    AvailableUnits = license.AvailableUnits,
                    CapabilityStatus = license.CapabilityStatus,
                    ConsumedUnits = license.ConsumedUnits,
                    SuspendedUnits = license.SuspendedUnits,
                    TotalUnits = license.TotalUnits,
                    WarningUnits = license.WarningUnits
                };
                cspLicenseOutList.Add(cspLicenseOut);
            }
            return cspLicenseOutList;
        }

        #region OfferLinks

        private static OfferLinks GetOfferLinksFromCspOfferLinksIn(CspOfferLinksIn cspOfferLinksIn)
        {
            // Only LearnMore is mapped, and it must be non-null.
            var link = GetLinkFromCspLinkIn(cspOfferLinksIn.LearnMore);
            return new OfferLinks { LearnMore = link };
        }

        private static Link GetLinkFromCspLinkIn(CspLinkIn cspLinkIn)
        {
            // The same Uri rules as GetOfferFromCspOfferIn apply. Headers must be non-null here,
            // unlike the outbound GetCspLinkOutFromLink, where null headers become an empty list.
            var uri = new Uri(cspLinkIn.Uri);
            var headers = cspLinkIn.Headers.Select(header => new KeyValuePair<string, string>(header.Key, header.Value)).ToList();
            // The SDK Link is built through its constructor with the parsed URI, the method text
            // as given and the copied header pairs.
            return new Link(uri, cspLinkIn.Method, headers);
        }
        #endregion

        #region UpgradeType

        private static UpgradeType GetUpgradeTypeFromString(string upgradeType)
        {
            // Matching is exact and case-sensitive. "UpgradeOnly" gives UpgradeOnly, while
            // "upgradeonly", null or unknown text gives None.
            switch (upgradeType)
            {
                case "None":
                    return UpgradeType.None;
                case "UpgradeOnly":
                    return UpgradeType.UpgradeOnly;
                case "UpgradeWithLicenseTransfer":
                    return UpgradeType.UpgradeWithLicenseTransfer;
                default:
                    return UpgradeType.None;
            }
        }
        #endregion

        #region  Licenses 
        /// <summary>
        /// Gets the license update from cspLicenseIn
        /// </summary>
        /// <param name="licenseIn">The license in.</param>
        internal static LicenseUpdate GetLicenseUpdateFrom(CspLicenseIn licenseIn)
        {
            // A null LicensesToAssign gives an empty assignment list rather than null.
            var licenseUpdate = new LicenseUpdate();

            var licensesToAssign = new List<LicenseAssignment>();
            if (licenseIn.LicensesToAssign != null)
            {
                foreach (var license in licenseIn.LicensesToAssign)
                {
                    // Only SkuId is taken from each requested license, and ExcludedPlans is set to
                    // null explicitly.
                    var licenseAssignment = new LicenseAssignment
                    {
                        ExcludedPlans = null,
                        SkuId = license.SkuId
                    };
                    licensesToAssign.Add(licenseAssignment);
                }
            }
            licenseUpdate.LicensesToAssign = licensesToAssign;
            // LicensesToRemove is passed through without mapping, so a null input stays null on
            // the update.
            licenseUpdate.LicensesToRemove = licenseIn.LicensesToRemove;

            return licenseUpdate;
        }

        #endregion

        #region Customer In
        /// <summary>
        /// Gets the customer in from customer out.
        /// </summary>
        /// <param name="customer">The customer.</param>
        /// <returns></returns>
        internal static CspCustomerIn GetCspCustomerInFromCustomer(Microsoft.Store.PartnerCenter.Models.Customers.Customer customer)
        {
            // The null-conditional read makes a null customer and a customer without a company
            // profile both return null instead of throwing.
            if (customer?.CompanyProfile == null)
            {
                return null;
            }

            // UserCredentials may be null here, as GetUserCredentialsOutFromCustomer returns null
            // when credentials are missing.
            var customerIn = new CspCustomerIn
            {
                UserCredentials = GetUserCredentialsOutFromCustomer(customer),
                CompanyName = customer.CompanyProfile.CompanyName,
                Domain = customer.CompanyProfile.Domain,
                TenantId = customer.CompanyProfile.TenantId
            };

            // Follows the same optional structure as GetCspCustomerProfileOutFromCustomer: the
            // billing contact fields need a billing profile, and the address fields also need a
            // default address.
            if (customer.BillingProfile != null)
            {
                customerIn.FirstName = customer.BillingProfile.FirstName;
                customerIn.LastName = customer.BillingProfile.LastName;
                customerIn.Email = customer.BillingProfile.Email;
                customerIn.Language = customer.BillingProfile.Language;
                customerIn.Culture = customer.BillingProfile.Culture;

                if (customer.BillingProfile.DefaultAddress != null)
                {
                    customerIn.AddressLine1 = customer.BillingProfile.DefaultAddress.AddressLine1;
                    customerIn.AddressLine2 = customer.BillingProfile.DefaultAddress.AddressLine2;
                    customerIn.City = customer.BillingProfile.DefaultAddress.City;
                    customerIn.State = customer.BillingProfile.DefaultAddress.State;
                    customerIn.Country = customer.BillingProfile.DefaultAddress.Country;
                    customerIn.PostalCode = customer.BillingProfile.DefaultAddress.PostalCode;
                    customerIn.Region = customer.BillingProfile.DefaultAddress.Region;
                    customerIn.PhoneNumber = customer.BillingProfile.DefaultAddress.PhoneNumber;
                }
            }

            return customerIn;
        }

        #endregion

        /// <summary>
        /// customerProfileDataList must be non-null. The result has one output per row, in input
        /// order.
        /// </summary>
        internal static List<CspCustomerProfileOut> GetCustomerProfileOutListFromCustomerProfileData(List<CustomerProfileData> customerProfileDataList)
        {
            var result = new List<CspCustomerProfileOut>();

            foreach (var customerProfileData in customerProfileDataList)
            {
                var cspCustomerProfileOut = new CspCustomerProfileOut();
                // DataMapper.Map fills the new object first, so the Id and Email assignments that
                // follow take precedence over whatever it set for those two properties.
                DataMapper.Map<CustomerProfileData, CspCustomerProfileOut>(customerProfileData, cspCustomerProfileOut);
                //rearrange the ID and Email entries
                cspCustomerProfileOut.Id = customerProfileData.CustomerId;
                cspCustomerProfileOut.Email = customerProfileData.EmailId;
                result.Add(cspCustomerProfileOut);
            }
            return result;
        }

        /// <summary>
        /// Each insight row is wrapped through the CspCustomerLicensesUsageInsightsOut constructor,
        /// in input order; items must be non-null.
        /// </summary>
        internal static List<CspCustomerLicensesUsageInsightsOut> GetCustomerLicensesUsageInsightsOut(IEnumerable<CustomerLicensesUsageInsights> items)
        {
            var result = new List<CspCustomerLicensesUsageInsightsOut>();

            foreach (var customerLicensesUsageInsights in items)
            {
                var cspCustomerLicensesUsageInsights = new CspCustomerLicensesUsageInsightsOut(customerLicensesUsageInsights);
                result.Add(cspCustomerLicensesUsageInsights);
            }

            return result;
        }

        /// <summary>
        /// Each row is wrapped through the CspCustomerLicensesDeploymentsInsightsOut constructor,
        /// in input order; items must be non-null.
        /// </summary>
        internal static List<CspCustomerLicensesDeploymentsInsightsOut> GetCustomerLicensesDeploymentsInsightsOut(IEnumerable<CustomerLicensesDeploymentInsights> items)
        {
            var result = new List<CspCustomerLicensesDeploymentsInsightsOut>();

            foreach (var customerLicensesDeploymentInsights in items)
            {
                var cspCustomerLicensesDeploymentInsights = new CspCustomerLicensesDeploymentsInsightsOut(customerLicensesDeploymentInsights);
                result.Add(cspCustomerLicensesDeploymentInsights);
            }

            return result;
        }

        /// <summary>
        /// Returns two fixed rows without calling any service. The first row uses the given id and
        /// name with constant counts, and the second row is entirely constant, so the arguments
        /// affect only the first row.
        /// </summary>
        internal static List<CspCustomerLicensesUsageInsightsOut> GetDummyCustomerLicensesUsageInsightsOut(string customerProfileId, string customerName)
        {
            return new List<CspCustomerLicensesUsageInsightsOut>
            {
                new CspCustomerLicensesUsageInsightsOut
                {
                    CustomerId = customerProfileId,
                    CustomerName = customerName,
                    LicensesActive = 10,
                    LicensesQualified = 5,
                    WorkloadCode = "WorloadCode",
                    WorkloadName = "WorkloadName"
                },
                new CspCustomerLicensesUsageInsightsOut
                {
                    CustomerId = "7657b717-53fe-46f9-aa44-71dbcb9e7ea0",
                    CustomerName = "Test",
                    LicensesActive = 999,
                    LicensesQualified = 9,
                    WorkloadCode = "Test",
                    WorkloadName = "Test"
                }
            };
        }

        /// <summary>
        /// Returns two fixed rows in the same way as the usage variant. The DeploymentPercent
        /// values are stored as written and are not computed from the deployed and sold counts.
        /// </summary>
        internal static List<CspCustomerLicensesDeploymentsInsightsOut> GetDummyCustomerLicensesDeploymentsInsightsOut(string customerProfileId, string customerName)
        {
            return new List<CspCustomerLicensesDeploymentsInsightsOut>
            {
                new CspCustomerLicensesDeploymentsInsightsOut
                {
                    CustomerId = customerProfileId,
                    CustomerName = customerName,
                    LicensesDeployed = 9,
                    LicensesSold = 4,
                    DeploymentPercent = 69
                },
                new CspCustomerLicensesDeploymentsInsightsOut
                {
                    CustomerId = "7657b717-53fe-46f9-aa44-71dbcb9e7ea0",
                    CustomerName = "Test",
                    LicensesDeployed = 9999,
                    LicensesSold = 99,
                    DeploymentPercent = 0.99
                }
            };
        }

        /// <summary>
        /// Groups flat subscription rows by CustomerId into one CspCustomerInformationOut per
        /// customer, ordered by first appearance. For example, rows (A, s1), (B, s2), (A, s3) give
        /// A with [s1, s3] followed by B with [s2].
        /// </summary>
        internal static List<CspCustomerInformationOut> GetAllCspCustomersOut(List<CustomerSubscriptions> allCustomerSubscriptions)
        {
            var allCustomers = new List<CspCustomerInformationOut>();

            foreach (var subscription in allCustomerSubscriptions)
            {
                var cspSubscription = new CspCustomerSubscriptionsOut();
                // Each row is mapped into a new subscription output before grouping, so every
                // input row yields exactly one list entry.
                DataMapper.Map<CustomerSubscriptions, CspCustomerSubscriptionsOut>(subscription, cspSubscription);
                // This is a linear search for each row, so cost grows with rows times customers.
                // SingleOrDefault never finds two matches, because a customer is added only in the
                // else branch when no match exists yet.
                var cspCustomer = allCustomers.SingleOrDefault(cs => cs.CustomerId == subscription.CustomerId);
                if (cspCustomer != null)
                {
                    cspCustomer.CspCustomerSubscriptionsList.Add(cspSubscription);
                }
                else
                {
                    CspCustomerInformationOut customer = new CspCustomerInformationOut
                    {
                        CustomerId = subscription.CustomerId,
                        CustomerName = subscription.CustomerName
                    };

                    // The new object's CspCustomerSubscriptionsList must be non-null after
                    // construction. The customer name comes from the first row for that id, and
                    // later rows do not change it.
                    customer.CspCustomerSubscriptionsList.Add(cspSubscription);
                    allCustomers.Add(customer);
                }
            }

            return allCustomers;
        }
    }
}
