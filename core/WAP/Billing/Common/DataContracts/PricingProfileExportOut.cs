/*
 * Exported pricing profile: its id, its name and its JSON content as bytes.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PricingProfileExportOut
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public byte[] JsonContent { get; set; }
    }
}
