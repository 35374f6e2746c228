/*
 * A named resource template held as JSON, with a text scope, a scope id and its creator.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    public interface IResourceTemplateData
    {
        long Id { get; set; }

        string Name { get; set; }

        string ResourceTemplateJson { get; set; }

        string ScopeString { get; set; }

        string ScopeId { get; set; }

        string CreatedBy { get; set; }
    }
}
