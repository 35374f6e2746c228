/*
 * Settable record for one subscription with its offer, order, billing, quantity, status and date
 * fields, plus nested lists of add-on subscriptions, offers available as add-ons and upgrade
 * options. The three nested lists start empty, but AddOnPurchaseStausList has no initializer and
 * stays null until assigned, so code that enumerates it needs a null check. The DateTime fields
 * are non-nullable and read as DateTime.MinValue when never set.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspSubscriptionOut
    {
        public string Id { get; set; }
        public string PartnerId { get; set; }
        public string OfferId { get; set; }
        public string OrderId { get; set; }
        public string ParentSubscriptionId { get; set; }
        public string BillingType { get; set; }
        public string UnitType { get; set; }
        public int Quantity { get; set; }
        public string Status { get; set; }
        public string FriendlyName { get; set; }
        public bool AutoRenewEnabled { get; set; }
        public DateTime CommitmentEndDate { get; set; }
        public string ContractType { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime EffectiveStartDate { get; set; }
        public string OfferName { get; set; }
        public string WapSubscriptionId { get; set; }
        public int MaxQuantity { get; set; }
        public int MinQuantity { get; set; }
        public int AssociatedAddOnCount { get; set; }
        public List<CspAddonSubscriptionOut> AddOnSubscriptions { get; set; } = new List<CspAddonSubscriptionOut>();
        public List<CspOfferOut> AvailableAddOnOffers { get; set; } = new List<CspOfferOut>();
        public List<CspUpgradeOut> Upgrades { get; set; } = new List<CspUpgradeOut>();
        public List<CspAddOnPurchaseStatus> AddOnPurchaseStausList { get; set; }
    }
}
