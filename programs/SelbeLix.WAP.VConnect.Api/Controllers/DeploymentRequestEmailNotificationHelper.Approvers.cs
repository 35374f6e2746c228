/*
 * Both overloads only turn their input into a one-line body and hand it to SendToApprovers.
 * SendToApprovers looks up the request management context from the current request's configuration
 * and sends each approver one mail through the caller's data context.
 */
using System.Linq;
using System.Web;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service.Email;
using SelbeLix.WAP.VConnect.Common;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Tells the approvers of the request management service's approval tiers that a request they
    /// decide on changed: one mail each, queued through EmailHelper (which queues nothing while the
    /// mail settings are not valid).
    /// </summary>
    public partial class DeploymentRequestEmailNotificationHelper
    {
        public void SendEmailToApprovers(VConnectDataContext context, DeploymentRequestData request, string subject)
        {
            // A null request sends nothing and raises no error.
            if (request == null) return;
            // For example, subject "Approved", name "Web", id 7 and subscription S give "Approved:
            // deployment request 'Web' (id 7) of subscription S."
            SendToApprovers(context, subject, string.Format("{0}: deployment request '{1}' (id {2}) of subscription {3}.", subject, request.Name, request.Id, request.SubscriptionId));
        }

        public void SendEmailToApprovers(VConnectDataContext context, RequestFormAttachmentData attachment, string subject)
        {
            if (attachment == null) return;
            SendToApprovers(context, subject, string.Format("{0}: '{1}' ({2}).", subject, attachment.Name, attachment.Url));
        }

        static void SendToApprovers(VConnectDataContext context, string subject, string body)
        {
            // The database setting is read from the configuration of the current HTTP request.
            var rms = WebAppLifecycleEventHandler.GetRmsContext(new VConnectRepositoryFactory(SelbeLix.Api.SelbeLixApi.GetCurrentConfigSetting(HttpContext.Current).DbSetting));
            if (rms == null) return;
            // Approvers are taken from every tier, not only the tier deciding this request.
            // Distinct leaves one mail per user even when someone approves in several tiers.
            var approvers = rms.ManagementDataService.GetApprovalTiers().SelectMany(t => t.Participants)
                .Where(p => p.ParticipantRole == ParticipantRoles.Approver).Select(p => p.UserId).Distinct();
            foreach (var approver in approvers)
                EmailHelper.SendEmail(context, approver, subject, body);
        }
    }
}
