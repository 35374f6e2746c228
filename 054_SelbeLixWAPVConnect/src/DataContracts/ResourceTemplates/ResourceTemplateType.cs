namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    /// <summary>
    /// Values are spaced by hundreds; keep existing numbers unchanged when adding kinds.
    /// </summary>
    public enum ResourceTemplateType
    {
        VConnectVmTemplate = 0,
        ArmTemplate = 100,
        VmImages = 200,
        LocalShareArmTemplate = 300,
        AzureResourceManager = 400,
        UserDefined = 500,
    }
}
