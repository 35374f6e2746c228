/*
 * Holds the finalized virtual machine name carried as a script result payload.
 */
namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class FinalizeVmNameDetails
    {
        public string FinalizedVmName { get; set; }
    }
}
