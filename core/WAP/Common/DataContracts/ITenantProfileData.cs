namespace SelbeLix.WAP.Common.DataContracts
{
    /// <summary>
    /// Marks the stored tenant profile records.
    /// </summary>
    public interface ITenantProfileData
    {
    }
}
