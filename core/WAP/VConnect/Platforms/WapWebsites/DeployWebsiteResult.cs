/*
 * Holds a deployment's success flag together with its collected output and error message text.
 */
using DeploymentObjects;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites
{
    public class DeployWebsiteResult
    {
        public bool IsSuccess { get; set; }
        public string OutputMessages { get; set; }
        public string ErrorMessages { get; set; }
    }
}
