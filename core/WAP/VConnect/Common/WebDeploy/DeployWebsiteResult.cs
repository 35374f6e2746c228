/*
 * Carries a website deployment's success flag with its output and error messages.
 */
namespace SelbeLix.WAP.VConnect.Common.WebDeploy
{
    public class DeployWebsiteResult
    {
        public bool IsSuccess { get; set; }

        public string OutputMessages { get; set; }

        public string ErrorMessages { get; set; }
    }
}
