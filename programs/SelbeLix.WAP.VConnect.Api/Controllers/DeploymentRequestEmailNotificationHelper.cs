using System.Web;
using SelbeLix.WAP.VConnect.Api.Service.Email;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Tells a deployment's owner what happened to their VM or deployment request (a retry
    /// resubmits it): the e-mail is queued through EmailHelper, which queues nothing while the
    /// mail settings are not valid.
    /// </summary>
    public partial class DeploymentRequestEmailNotificationHelper
    {
        public void SendEmailTo(string toEmail, string resourceName, long resourceId, string notification)
        {
            if (string.IsNullOrEmpty(toEmail)) return;
            using (var context = SelbeLix.Api.SelbeLixApi.GetCurrentConfigSetting(HttpContext.Current).GetDataContext())
            {
                EmailHelper.SendEmail(context, toEmail, string.Format("{0}: {1}", notification, resourceName),
                    string.Format("{0} '{1}' (id {2}): {3}", "Deployment of", resourceName, resourceId, notification));
            }
        }
    }
}
