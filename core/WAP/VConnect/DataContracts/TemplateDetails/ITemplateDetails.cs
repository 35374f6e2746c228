/*
 * Describes a template as listed from a source: its id, name, summary and description, last update
 * date, owner user details with profile image and page URLs, source URLs for root, metadata,
 * readme and license, a source type string, and the template type as both enum and string.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.TemplateDetails
{
    using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
    using System;

    public interface ITemplateDetails
    {
        string TemplateId { get; set; }
        /// <summary>
        /// A plain DateTime, unlike the DateTimeOffset sync time on stored template details.
        /// </summary>
        DateTime TemplateDateUpdated { get; set; }
        string TemplateDescription { get; set; }
        string TemplateName { get; set; }
        string TemplateOwnerUserCompany { get; set; }
        string TemplateOwnerUserHtmlUrl { get; set; }
        string TemplateOwnerUserId { get; set; }
        string TemplateOwnerUserLocation { get; set; }
        string TemplateOwnerUserName { get; set; }
        string TemplateOwnerUserProfileImageUrl { get; set; }
        string TemplateSourceLicenseUrl { get; set; }
        string TemplateSourceMetadataUrl { get; set; }
        string TemplateSourceReadmeHtmlUrl { get; set; }
        string TemplateSourceRootUrl { get; set; }
        string TemplateSourceType { get; set; }
        string TemplateSourceUrl { get; set; }
        string TemplateSummary { get; set; }
        ResourceTemplateType TemplateType { get; set; }
        string TemplateTypeString { get; set; }
    }
}
