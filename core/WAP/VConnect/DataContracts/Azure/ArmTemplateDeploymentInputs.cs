using SelbeLix.WAP.VConnect.DataContracts.Roles;

namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    /// <summary>
    /// The tenant subscription, its resource group and the Azure subscription connection whose ARM
    /// deployment options are asked for.
    /// </summary>
    public class CreateArmTemplateDeploymentCreationOptionsInData
    {
        public string SubscriptionIdUniqueReference { get; set; }
        public long ResourceGroupId { get; set; }
        public int SubscriptionConnectionId { get; set; }
    }

    /// <summary>
    /// An ARM template deployment into an existing resource group: SubscriptionId is the Azure
    /// connection, TemplateJson the merged parameter definition (its default values are the values).
    /// </summary>
    public class VirtualMachineActionInputData
    {
        public string SubscriptionIdUniqueReference { get; set; }
        public int SubscriptionId { get; set; }
        public string ResourceGroupName { get; set; }
        public long ResourceGroupId { get; set; }
        public bool RunAsynchronously { get; set; }
        public string ResourceGroupLocation { get; set; }
        public long ResourceTemplateId { get; set; }
        public string TemplateJson { get; set; }
        public ConnectedUserInfo UserInfo { get; set; }
    }
}
