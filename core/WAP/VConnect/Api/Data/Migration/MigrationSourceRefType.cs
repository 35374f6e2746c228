/*
 * Lists the kinds of migration source reference, with spaced numeric values.
 */
namespace SelbeLix.WAP.VConnect.Api.Data.Migration
{
    public enum MigrationSourceRefType
    {
        None = 0,
        DiscoveredResource = 10,
        ManagedResource = 500,
        Custom = 1000,
    }
}
