/*
 * Pairs a pricing profile id with the base profile id it maps to.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BasePricingProfileMappingDataIn
    {
        public int ProfileId { get; set; }
        public int BaseProfileId { get; set; }
    }      
}
