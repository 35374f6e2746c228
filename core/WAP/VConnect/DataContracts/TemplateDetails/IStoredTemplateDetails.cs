/*
 * Extends the template details contract with what a stored template adds: a disabled flag, last
 * sync time, scope as enum, string and id, the storage container name, content, parameters,
 * license and readme URLs, and a subcategory.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.TemplateDetails
{
    using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
    using System;

    public interface IStoredTemplateDetails : ITemplateDetails
    {
        bool IsDisabled { get; set; }
        DateTimeOffset LastSyncDateTime { get; set; }
        ResourceTemplateScopeType Scope { get; set; }
        string ScopeId { get; set; }
        string ScopeString { get; set; }
        string StoredTemplateContainerName { get; set; }
        string StoredTemplateContentDownloadUrl { get; set; }
        string StoredTemplateLicenseUrl { get; set; }
        string StoredTemplateParametersDownloadUrl { get; set; }
        string StoredTemplateReadmeHtmlUrl { get; set; }
        string SubCategory { get; set; }
    }
}
