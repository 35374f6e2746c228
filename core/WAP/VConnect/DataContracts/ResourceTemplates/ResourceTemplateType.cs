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
        // A template in this product's own second manifest format: only recorded as a deployment, not deployed through ARM (TenantController.AzureAndTemplateAsync).
        SelbeLixV2 = 600,
        // A core template: stored already pre-processed, so it is deployed without reading its JSON again (TenantController.ResourceTemplateEditAndDeploy).
        CoreTemplate = 700,
        // A local share repository entry: a PowerShell script with the ARM template it deploys (TenantController.ArmTemplates).
        PowershellScript = 800,
    }
}
