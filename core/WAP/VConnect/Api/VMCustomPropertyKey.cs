namespace SelbeLix.WAP.VConnect.Api
{
    /// <summary>
    /// Custom properties of a vSphere VM config naming where the VM is placed; the member name is
    /// the property's key.
    /// </summary>
    public enum VMCustomPropertyKey
    {
        TargetFolder,
        TargetRootFolder,
        TargetResourcePool,
        TargetNetworkFolder
    }
}
