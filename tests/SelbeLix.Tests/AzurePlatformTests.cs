using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// The Azure VM template (057) given no steps of its own builds its four ARM steps in code,
	/// each of the first three aimed at the same resource group and location.
	/// </summary>
	public class AzurePlatformTests
	{
		[Fact]
		public void VmTemplateBuildsTheArmStepsForItsResourceGroup()
		{
			var template = new DeployAzureVMTemplate("web01", 5, 7, 42, "sub-1", "user@example.test", "rg-tenant", 9, "westeurope", true, null, true);

			var data = template.GetDeploymentData();
			var steps = OperationTemplate.Load(data.OperationTemplateJson).Operations;

			Assert.Equal("Azure-DeployVM-web01-42", data.DeploymentName);
			Assert.Equal("42", data.ResourceId);
			Assert.Equal("rg-tenant", data.InputParameters["ResourceGroupName"]);
			Assert.Equal(new[] { "CreateAzureResourceGroupOp", "ValidateArmTemplateOp", "DeployArmTemplateOp", "FinishCreateArmVmOp" },
				steps.Select(s => s.Name).ToArray());
			Assert.All(steps.Take(3), s => Assert.Equal("westeurope", s.Params["Location"].ToString()));
			Assert.Equal(2, steps[3].MaxRetryAttempts);
		}
	}
}
