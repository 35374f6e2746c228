namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    /// <summary>
    /// Stored numeric values; keep them fixed so existing records still match.
    /// </summary>
    public enum ResourceTemplateScopeType
    {
        Unrestricted = 0,
        SelectedPlans = 100,
        TenantSubscription = 200
    }
}
