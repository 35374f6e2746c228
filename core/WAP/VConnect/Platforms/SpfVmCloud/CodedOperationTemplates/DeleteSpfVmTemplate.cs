/*
 * Models the deletion of one VM on the SpfVmCloud platform as an operation template. Each
 * constructor passes the VM identifiers and the template source, either a file or inline JSON, to
 * the VM base class and then calls Init. The default item list holds a single delete step.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.CodedOperationTemplates
{
    public class DeleteSpfVmTemplate : BaseVMOperationTemplate
    {
        public DeleteSpfVmTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, string subscriptionId, string userEmailId, string templatesSubLookupPath, string operationTemplateFileName = "SpfStandAloneVMDeleteTemplate.json") : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId, templatesSubLookupPath, operationTemplateFileName) { Init(); }
        public DeleteSpfVmTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, string subscriptionId, string userEmailId, string operationTemplateJson, bool isOperationTemplateJson) : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId, operationTemplateJson) { Init(); }

        /// <summary>
        /// For VMName "web01" and VMConfigDataId 42 this yields "SpfVmCloud-DeleteVM-web01-42", so
        /// two configs of the same VM get different names.
        /// </summary>
        public override string DeploymentName { get { return $"SpfVmCloud-DeleteVM-{VMName}-{VMConfigDataId}"; } }

        public override IDeploymentData GetDeploymentData()
        {
            return GetBasicDeploymentData();
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            var opsProviderName = "SpfVmCloudOperationsProvider";
            Name = GetType().FullName;
            // typeof(...).Name gives the bare class name, so renaming DeleteSpfVmOp changes the
            // operation name this item refers to.
            var op1 = new OperationTemplateItem()
            {
                Name = typeof(DeleteSpfVmOp).Name,
                Label = "Delete VM",
                Provider = opsProviderName,
                Type = OperationTemplateItemType.Operation,
            };
            Operations.Add(op1);
        }
    }
}
