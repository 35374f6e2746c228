/*
 * Identifies a VM by config id, host server and name, and gives the requested screenshot width and
 * height.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class ScreenshotInput
    {
        public int VMConfigId { get; set; }

        public string HostServer { get; set; }

        public string VMName { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
