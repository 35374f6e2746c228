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
        // A template in this product's own second manifest format: only recorded as a deployment, not deployed through ARM (TenantController.17).
        SelbeLixV2 = 600,
    }
}
