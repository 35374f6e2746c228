/*
 * Downloads a hosted website's content to a local folder. It fetches the site's publishing profile
 * through the cloud client, works out the target folder, and hands both to the Web Deploy helper.
 * Trace events raised by the helper collect in a per-instance buffer, which is added to the error
 * result if the download fails. On success the folder path is returned under a result key that
 * carries the site name.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.Web.Hosting.Administration.Client;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites.Operations
{
    public class DownloadWapWebsiteOp : WapWebsiteSiteOperationBase
    {
        public string TargetDir { get; set; }
        /// <summary>
        /// The trace handler fills this during DownloadSite and nothing clears it, so running
        /// Execute twice on one instance keeps the earlier messages.
        /// </summary>
        StringBuilder _messages = new StringBuilder();

        public DownloadWapWebsiteOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            using (WebCloudClient client = GetCloudClient())
            {
                // This call sits outside the try block, so a failure here reaches the caller as an
                // exception rather than as an error result.
                XmlElement profile = client.GetPublishingProfileXml(Subscription, WebSpace, this.SiteName);

                if (string.IsNullOrEmpty(TargetDir))
                {
                    // Example: if TargetDir is empty and the site is 'shop', the folder becomes
                    // {current dir}\{DeploymentId}\{OperationId}\shop. A relative TargetDir such
                    // as 'out' goes under the same two levels, and a rooted path is used as given.
                    TargetDir = Path.Combine(Environment.CurrentDirectory, this.DeploymentId.ToString(), OperationId.ToString(), this.SiteName);
                }
                else if (!Path.IsPathRooted(TargetDir))
                {
                    TargetDir = Path.Combine(Environment.CurrentDirectory, this.DeploymentId.ToString(), OperationId.ToString(), TargetDir);
                }

                try
                {
                    var wdHelper = new DeploymentObjects.WebDeployHelper();
                    // The handler is attached before the download starts so that every trace line
                    // is captured for the error message.
                    wdHelper.DeploymentTraceEventHandler += WdHelper_DeploymentTraceEventHandler;
                    var summary = wdHelper.DownloadSite(profile.OuterXml, TargetDir);

                    JsonParameters result = new JsonParameters();
                    // The key carries the site name; for example, site 'shop' gives
                    // 'shop-DownloadDir'.
                    result.Add(string.Format("{0}-DownloadDir", this.SiteName), TargetDir);

                    return OperationResult.GetSuccessWithResult(string.Format("Successfully downloaded site '{0}'. TotalChanges: {1}. Bytes Copied: {2}.", this.SiteName, summary.TotalChanges, summary.BytesCopied), result);
                }
                catch (Exception ex)
                {
                    return OperationResult.GetCompletedWithError(string.Format("Error downloading site. Ex: '{0}'. Web Deploy Messages: {1}", ex, _messages), null, null);
                }
            }
        }
        private void WdHelper_DeploymentTraceEventHandler(object sender, Microsoft.Web.Deployment.DeploymentTraceEventArgs e)
        {
            // Adds one line per trace event: the message, followed by the event args' own string
            // form.
            _messages.AppendLine(string.Format("{0}. {1}", e.Message, e));
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotImplementedException();
        }
    }
}
