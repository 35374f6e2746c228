/*
 * Input holding a pricing profile id and raw JSON content to import.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ImportMeterResourceIn
    {
        public int PricingprofileId { get; set; }
        public string JsonContent { get; set; }
    }
}
