/*
 * Script payload saying whether a VM name is valid, with alternate names.
 */
namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class PreValidateVmNameDetails
    {
        public bool IsValid { get; set; }

        public string AlternateVmNamesCsv { get; set; }

    }
}
