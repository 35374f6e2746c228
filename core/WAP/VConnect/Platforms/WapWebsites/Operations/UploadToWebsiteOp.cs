using System;
using System.IO;
using System.Text;
using System.Xml;
using Wap.ApiClient.Websites;
using SelbeLix.Operations.Common;
using SelbeLix.Util;
using SelbeLix.WAP.Jobs.Extensions;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.WapWebsites;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using Microsoft.SqlServer.Dac;

namespace SelbeLix.WAP.VConnect.Platforms.WapWebsites.Operations
{
	/// <summary>
	/// Deploys the contents of a local download directory to a website using a publish profile
	/// string. Both inputs are read from the input parameters, under keys derived from the source
	/// and target site names. Missing inputs return an error result before any deployment starts.
	/// Trace events from the deploy helper are collected, but they appear only in the error result.
	/// The success result reports the helper's change and byte counts.
	/// </summary>
	public class UploadToWebsiteOp : VConnectOperation
	{
		public string SourceSiteName { get; set; }
		public string TargetSiteName { get; set; }
		
		StringBuilder _messages = new StringBuilder();

		public UploadToWebsiteOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
		{
		}

		public UploadToWebsiteOp(string scriptFileName, IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base((IVConnectOpsProviderRepositoryFactory)repository, inputParameters)
		{
		}

		public override OperationResult Execute()
		{
			string value;
			// For a source site "shop", the key is "shop-DownloadDir". A missing key leaves the
			// value null, which the check below rejects.
			string key = string.Format("{0}-DownloadDir", SourceSiteName);
			InputParameters.TryGetValue(key, out value);
			if (string.IsNullOrEmpty(value) || !Directory.Exists(value))
			{
				return OperationResult.GetCompletedWithError(string.Format("Source Directory '{0}' = '{1}' is empty or does not exist.", key, value));
			}
			string publishXml;
			// The profile is looked up by the target site name, so source and target can be
			// different sites.
			var publishProfileInputKey = string.Format("{0}-PublishProfile", TargetSiteName);
			InputParameters.TryGetValue(publishProfileInputKey, out publishXml);
			if (string.IsNullOrEmpty(publishXml))
			{
				return OperationResult.GetCompletedWithError(string.Format("Publish Xml is empty or does not exist. '{0}' = ''", publishProfileInputKey));
			}

			try
			{
				var wdHelper = new DeploymentObjects.WebDeployHelper();
				// The handler is attached before deploying so that trace messages reach _messages
				// if the deploy throws.
				wdHelper.DeploymentTraceEventHandler += WdHelper_DeploymentTraceEventHandler;

				// The call runs synchronously, and its result supplies the TotalChanges and
				// BytesCopied reported below.
				var r = wdHelper.DeployContentToOneSite(value, publishXml);

				
				return OperationResult.GetSuccess(string.Format("Website content uploaded successfully. Total Changes: {0}. Bytes Copied: {1}.", r.TotalChanges, r.BytesCopied));
			}
			catch (Exception ex)
			{
				return OperationResult.GetCompletedWithError(string.Format("Error uploading site. Ex: '{0}'. Web Deploy Messages: {1}", ex, _messages));
			}
		}

		private void WdHelper_DeploymentTraceEventHandler(object sender, Microsoft.Web.Deployment.DeploymentTraceEventArgs e)
		{
			// Each entry holds the event message followed by the event args' own string form.
			_messages.AppendLine(string.Format("{0}. {1}", e.Message, e));
		}
	}
}
