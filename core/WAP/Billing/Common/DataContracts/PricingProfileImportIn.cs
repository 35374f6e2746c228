/*
 * Pricing profile to import: its id, profile name and JSON content as bytes.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PricingProfileImportIn
    {
        public int Id { get; set; }
        public string ProfileName { get; set; }
        public byte[] JsonContent { get; set; }
    }
}
