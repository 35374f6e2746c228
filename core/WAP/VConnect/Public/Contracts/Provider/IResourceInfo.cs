namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// Marks a resource description whose public properties are stored as a resource
    /// configuration's custom properties.
    /// </summary>
    public interface IResourceInfo
    {
    }
}
