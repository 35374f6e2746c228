/*
 * Maps one usage and cost row, given as JSON with snake_case keys, onto typed properties through
 * Newtonsoft JsonProperty attributes. Keys fall into groups by prefix: identity_, bill_,
 * line_item_, product_, pricing_, reservation_ and resource_tags_. Costs, usage amounts and unused
 * reservation quantities bind to double, the billing period and line item usage bounds bind to
 * DateTime, and rates, reservation times and every product attribute stay strings. The class holds
 * data only; nothing in it validates, converts or totals values, so callers parse the string
 * fields themselves.
 */
using SelbeLix.WAP.Billing.Common.Lanvitor;
using Newtonsoft.Json;
using System;

namespace SelbeLix.WAP.Billing.Common.AWS
{
    public class AwsUsagePayload
    {
        /// <summary>
        /// Both identity values are kept as raw text; the time interval is not split into a start
        /// and an end here.
        /// </summary>
        [JsonProperty("identity_line_item_id")]
        public string IdentityLineItemId { get; set; }

        [JsonProperty("identity_time_interval")]
        public string IdentityTimeInterval { get; set; }

        [JsonProperty("bill_invoice_id")]
        public string BillInvoiceId { get; set; }

        [JsonProperty("bill_billing_entity")]
        public string BillingEntity { get; set; }

        [JsonProperty("bill_bill_type")]
        public string BillType { get; set; }

        [JsonProperty("bill_payer_account_id")]
        public string BillPayerAccountId { get; set; }

        /// <summary>
        /// Non-nullable DateTime: Newtonsoft parses the JSON date text, an absent key leaves
        /// DateTime.MinValue, and with default settings a JSON null makes deserialization throw.
        /// </summary>
        [JsonProperty("bill_billing_period_start_date")]
        public DateTime BillingPeriodStartDate { get; set; }

        [JsonProperty("bill_billing_period_end_date")]
        public DateTime BillingPeriodEndDate { get; set; }

        /// <summary>
        /// Binding follows the attribute key, not the property name, so renaming this property
        /// changes nothing about which JSON field fills it; only editing the attribute string does.
        /// </summary>
        [JsonProperty("line_item_usage_account_id")]
        public string LineTimeUsageAccountId { get; set; }

        [JsonProperty("line_item_line_item_type")]
        public string LineItemType { get; set; }

        /// <summary>
        /// Same DateTime rules as the billing period bounds; nothing here checks that this usage
        /// window lies inside the billing period.
        /// </summary>
        [JsonProperty("line_item_usage_start_date")]
        public DateTime LineItemUsageStartDate { get; set; }

        [JsonProperty("line_item_usage_end_date")]
        public DateTime LineItemUsageEndDate { get; set; }

        /// <summary>
        /// Filled from the line_item_ group, not the product_ group, despite its property name.
        /// </summary>
        [JsonProperty("line_item_product_code")]
        public string ProductCode { get; set; }

        [JsonProperty("line_item_usage_type")]
        public string LineItemUsageType { get; set; }

        [JsonProperty("line_item_operation")]
        public string LineItemOperation { get; set; }

        [JsonProperty("line_item_availability_zone")]
        public string LineItemAvailabilityZone { get; set; }

        [JsonProperty("line_item_resource_id")]
        public string LineItemResourceId { get; set; }

        /// <summary>
        /// Bound to double, so amounts carry binary floating-point error and sums over many rows
        /// can differ from decimal totals in the last digits; an absent key leaves 0.
        /// </summary>
        [JsonProperty("line_item_usage_amount")]
        public double LineItemUsageAmount { get; set; }

        /// <summary>
        /// An absent key leaves 0.0, so a zero factor may mean the key was missing rather than
        /// reported.
        /// </summary>
        [JsonProperty("line_item_normalization_factor")]
        public double LineItemNormalizationFactor { get; set; }

        /// <summary>
        /// Text, unlike LineItemNormalizationFactor above, so comparing it with factor times usage
        /// amount, e.g. factor 4 and amount 2 giving 8, requires parsing this value first.
        /// </summary>
        [JsonProperty("line_item_normalized_usage_amount")]
        public string LineItemNormalizationUsageAmount { get; set; }

        /// <summary>
        /// Currency arrives as text per row and the double cost fields carry none of their own, so
        /// summing costs over rows with differing codes mixes currencies.
        /// </summary>
        [JsonProperty("line_item_currency_code")]
        public string LineAmountCurrencyCode { get; set; }

        /// <summary>
        /// Rates stay text while the matching costs, LineItemUnblendedCost and LineItemBlendedCost,
        /// bind to double; any arithmetic on a rate must parse it first.
        /// </summary>
        [JsonProperty("line_item_unblended_rate")]
        public string LineItemUnblendedRate { get; set; }

        [JsonProperty("line_item_unblended_cost")]
        public double LineItemUnblendedCost { get; set; }

        [JsonProperty("line_item_blended_rate")]
        public string LineItemBlendedRate { get; set; }

        [JsonProperty("line_item_blended_cost")]
        public double LineItemBlendedCost { get; set; }

        [JsonProperty("line_item_line_item_description")]
        public string LineItemDescription { get; set; }

        [JsonProperty("line_item_tax_type")]
        public string LineItemTaxType { get; set; }

        [JsonProperty("line_item_legal_entity")]
        public string LineItemLegalEntity { get; set; }

        /// <summary>
        /// From here to ProductVolumeType every product_ field is a string, including
        /// numeric-looking ones such as vCPU count, memory and clock speed, so units and numbers
        /// arrive exactly as written in the JSON.
        /// </summary>
        [JsonProperty("product_product_name")]
        public string ProductName { get; set; }

        [JsonProperty("product_availability")]
        public string ProductAvailability { get; set; }

        [JsonProperty("product_capacitystatus")]
        public string ProductCapacityStatus { get; set; }

        [JsonProperty("product_clock_speed")]
        public string ProductClockSpeed { get; set; }

        [JsonProperty("product_current_generation")]
        public string ProductCurrentGeneration { get; set; }

        [JsonProperty("product_durability")]
        public string ProductDurability { get; set; }

        [JsonProperty("product_ecu")]
        public string ProductEcu { get; set; }

        [JsonProperty("product_from_location")]
        public string ProductFromLocation { get; set; }

        [JsonProperty("product_from_location_type")]
        public string ProductFromLocationType { get; set; }

        [JsonProperty("product_group")]
        public string ProductGroup { get; set; }

        [JsonProperty("product_group_description")]
        public string ProductGroupDescription { get; set; }

        [JsonProperty("product_instance_family")]
        public string ProductInstanceFamily { get; set; }

        [JsonProperty("product_instance_type")]
        public string ProductInstanceType { get; set; }

        [JsonProperty("product_instance_type_family")]
        public string ProductInstanceTypeFamily { get; set; }

        [JsonProperty("product_license_model")]
        public string ProductLicenseModel { get; set; }

        [JsonProperty("product_location")]
        public string ProductLocation { get; set; }

        [JsonProperty("product_location_type")]
        public string ProductLocationType { get; set; }

        [JsonProperty("product_max_iops_burst_performance")]
        public string ProductMaxIOPSBurstPerformance { get; set; }

        [JsonProperty("product_max_iopsvolume")]
        public string ProductMaxIOPSVolume { get; set; }

        [JsonProperty("product_max_throughputvolume")]
        public string ProductMaxThroughputVolume { get; set; }

        [JsonProperty("product_max_volume_size")]
        public string ProductMaxVolumeSize { get; set; }

        [JsonProperty("product_memory")]
        public string ProductMemory { get; set; }

        [JsonProperty("product_network_performance")]
        public string ProductMemoryPerformance { get; set; }

        [JsonProperty("product_normalization_size_factor")]
        public string ProductNormalizationSizeFactor { get; set; }

        [JsonProperty("product_operating_system")]
        public string ProductOperatingSystem { get; set; }

        [JsonProperty("product_operation")]
        public string ProductOperation { get; set; }

        [JsonProperty("product_physical_processor")]
        public string ProductPhysicalProcessor { get; set; }

        [JsonProperty("product_pre_installed_sw")]
        public string ProductPreInstalledSoftware { get; set; }

        [JsonProperty("product_processor_architecture")]
        public string ProductProcessorArchitecture { get; set; }

        [JsonProperty("product_processor_features")]
        public string ProductProcessorFeatures { get; set; }

        [JsonProperty("product_product_family")]
        public string ProductProductFamily { get; set; }

        [JsonProperty("product_provisioned")]
        public string ProductProvisioned { get; set; }

        [JsonProperty("product_region")]
        public string ProductRegion { get; set; }

        [JsonProperty("product_request_type")]
        public string ProductRequestType { get; set; }

        [JsonProperty("product_servicecode")]
        public string ProductServicecode { get; set; }

        [JsonProperty("product_servicename")]
        public string ProductServiceName { get; set; }

        [JsonProperty("product_sku")]
        public string productSku { get; set; }

        [JsonProperty("product_storage")]
        public string ProductStorage { get; set; }

        [JsonProperty("product_storage_class")]
        public string ProductStorageClass { get; set; }

        [JsonProperty("product_storage_media")]
        public string ProductStorageMedia { get; set; }

        [JsonProperty("product_tenancy")]
        public string ProductTenancy { get; set; }

        [JsonProperty("product_to_location")]
        public string ProductToLocation { get; set; }

        [JsonProperty("product_to_location_type")]
        public string ProductToLocationType { get; set; }

        [JsonProperty("product_transfer_type")]
        public string ProductTransferType { get; set; }

        [JsonProperty("product_usagetype")]
        public string ProductUsageType { get; set; }

        [JsonProperty("product_vcpu")]
        public string ProductVcpu { get; set; }

        [JsonProperty("product_volume_type")]
        public string ProductVolumeType { get; set; }

        [JsonProperty("pricing_rate_id")]
        public string PricingRateId { get; set; }

        /// <summary>
        /// Same split as the line item pairs: the public on-demand cost is a double and the public
        /// on-demand rate below stays text.
        /// </summary>
        [JsonProperty("pricing_public_on_demand_cost")]
        public double PricingPublicOnDemandCost { get; set; }

        [JsonProperty("pricing_public_on_demand_rate")]
        public string PricingPublicOnDemandRate { get; set; }

        [JsonProperty("pricing_term")]
        public string PricingTerm { get; set; }

        [JsonProperty("pricing_unit")]
        public string PricingUnit { get; set; }

        /// <summary>
        /// Reservation money and quantity fields bind to double; a row without these keys gets 0,
        /// which cannot be told apart from a reported zero.
        /// </summary>
        [JsonProperty("reservation_amortized_upfront_cost_for_usage")]
        public double ReservationAmortizedUpfrontCostForUsage { get; set; }

        [JsonProperty("reservation_amortized_upfront_fee_for_billing_period")]
        public double ReservationAmortizedUpfrontFeeForBillingPeriod { get; set; }

        [JsonProperty("reservation_effective_cost")]
        public double ReservationEffectiveCost { get; set; }

        /// <summary>
        /// Reservation start and end times stay strings, unlike the line item dates, so any text,
        /// including an empty string, is kept without date parsing.
        /// </summary>
        [JsonProperty("reservation_end_time")]
        public string ReservationEndTime { get; set; }

        [JsonProperty("reservation_modification_status")]
        public string ReservationModificationStatus { get; set; }

        /// <summary>
        /// Reservation unit counts are text as well, while the unused quantities further down are
        /// doubles.
        /// </summary>
        [JsonProperty("reservation_normalized_units_per_reservation")]
        public string ReservationNormalizedUnitsPerReservation { get; set; }

        [JsonProperty("reservation_recurring_fee_for_usage")]
        public double ReservationRecurringFeeForUsage { get; set; }

        [JsonProperty("reservation_start_time")]
        public string ReservationStartTime { get; set; }

        [JsonProperty("reservation_subscription_id")]
        public string ReservationSubscriptionId { get; set; }

        [JsonProperty("reservation_total_reserved_normalized_units")]
        public string ReservationTotalReservedNormalizedUnits { get; set; }

        [JsonProperty("reservation_total_reserved_units")]
        public string ReservationTotalReservedUnits { get; set; }

        [JsonProperty("reservation_units_per_reservation")]
        public string ReservationUnitsPerReservation { get; set; }

        [JsonProperty("reservation_unused_amortized_upfront_fee_for_billing_period")]
        public double ReservationUnusedAmortizedUpfrontFeeForBillingPeriod { get; set; }

        [JsonProperty("reservation_unused_normalized_unit_quantity")]
        public double ReservationUnusedNormalizedUnitQuantity { get; set; }

        [JsonProperty("reservation_unused_quantity")]
        public double ReservationUnusedQuantity { get; set; }

        [JsonProperty("reservation_unused_recurring_fee")]
        public double ReservationUnusedRecurringFee { get; set; }

        [JsonProperty("reservation_upfront_value")]
        public double ReservationUpfrontValue { get; set; }

        /// <summary>
        /// Only tag columns with these exact keys are captured; with Newtonsoft's default
        /// missing-member handling, other tag keys in the JSON are silently ignored.
        /// </summary>
        [JsonProperty("resource_tags_user_name")]
        public string ResourceTagsUserName { get; set; }

        [JsonProperty("resource_tags_user_subscription_id")]
        public string ResourceTagsUserSubscriptionId { get; set; }

        /// <summary>
        /// Further product_ keys declared after the tag fields; declaration order has no effect on
        /// binding.
        /// </summary>
        [JsonProperty("product_description")]
        public string ProductDescription { get; set; }

        [JsonProperty("product_free_query_types")]
        public string ProductFreeQueryTypes { get; set; }

        [JsonProperty("product_version")]
        public string ProductVersion { get; set; }

    }
}
