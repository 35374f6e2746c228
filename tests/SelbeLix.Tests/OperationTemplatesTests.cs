using System.Collections.Generic;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.CodedOperationTemplates;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// The coded operation templates build the deployment record that is queued for the operations
	/// engine: its name, owner, resource and input parameters, and the template's steps as JSON.
	/// </summary>
	public class OperationTemplatesTests
	{
		[Fact]
		public void NetworkTemplateBuildsItsDeploymentData()
		{
			var steps = new OperationTemplate { Name = "Net" };
			steps.Operations.Add(new OperationTemplateItem { Name = "CreateSpfVmNetworkOp", Provider = "SpfVmCloudOperationsProvider" });
			var template = new DeploySpfNetworkTemplate("web", 42, 3, 7, 9, "sub-1", "user@example.test", new ParameterValues(), steps.ToString(), true);

			var data = template.GetDeploymentData();

			Assert.Equal("SpfVmCloud-CreateVirtualNetwork-web-42", data.DeploymentName);
			Assert.Equal("42", data.ResourceId);
			Assert.Equal("web", data.ResourceName);
			Assert.Equal("sub-1", data.OwnerId);
			Assert.Equal(DeploymentStatus.Created, data.Status);
			Assert.Equal("7", data.InputParameters["PlatformConnectionId"]);
			Assert.Equal("CreateSpfVmNetworkOp", OperationTemplate.Load(data.OperationTemplateJson).Operations[0].Name);
		}

		[Fact]
		public void CustomCommandTemplateCarriesTheCallersStepsAndTheMachine()
		{
			var step = new OperationTemplateItem { Name = "VMScriptOp", Provider = "VConnectOperationsProvider" };
			var template = new VCenterCustomCommandOperationTemplate("sub-1", "user@example.test", 7, "VCenter", "Resize web01", "web01", 12, 5,
				new ParameterValues(), true, new List<OperationTemplateItem> { step }, "Templates", "resize.ps1", "vm-100", "pool", "folder", "/root");

			var data = template.GetDeploymentData();

			Assert.Equal("Resize web01", data.DeploymentName);
			Assert.Equal("12", data.ResourceId);
			Assert.True(data.IsSecureParamsEncrypted);
			Assert.Equal("vm-100", data.InputParameters["VMId"]);
			Assert.Equal("VMScriptOp", OperationTemplate.Load(data.OperationTemplateJson).Operations[0].Name);
		}
	}
}
