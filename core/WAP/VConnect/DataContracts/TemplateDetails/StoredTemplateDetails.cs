/*
 * Holds template metadata in two forms. TemplateDetails describes a template at its source.
 * StoredTemplateDetails adds the stored container and download URLs, a scope and sync state. Enums
 * are also exposed as strings, so they can pass through text-only storage or mapping. A
 * TemplateDetails turns into a stored record through the mapper, and the conversion stamps the
 * sync time.
 */
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.TemplateDetails
{
    public class StoredTemplateDetails : IStoredTemplateDetails, ITemplateDetails
    {
        public string TemplateId { get; set; }

        public string StoredTemplateContainerName { get; set; }
        public string StoredTemplateContentDownloadUrl { get; set; }
        public string StoredTemplateParametersDownloadUrl { get; set; }
        public string StoredTemplateReadmeHtmlUrl { get; set; }
        public string StoredTemplateLicenseUrl { get; set; }

        public SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateScopeType Scope
        {
            get; set;
        }
        /// <summary>
        /// The getter returns the enum name. The setter ignores null, empty or unparseable text, so
        /// Scope keeps its old value. Enum.TryParse is case-sensitive by default and also accepts
        /// numbers: "Unrestricted" parses, but "unrestricted" leaves Scope as it was.
        /// </summary>
        public string ScopeString
        {
            get { return Scope.ToString(); }
            set
            {
                ResourceTemplates.ResourceTemplateScopeType val;
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out val))
                {
                    this.Scope = val;
                }
            }
        }
        public string ScopeId { get; set; }
        public string SubCategory
        {
            get;set;
        }
        public DateTimeOffset LastSyncDateTime { get; set; }
        public bool IsDisabled { get; set; }

        public string TemplateName { get; set; }
        public string TemplateDescription { get; set; }
        public string TemplateSummary { get; set; }

        public string TemplateOwnerUserId { get; set; }

        public string TemplateOwnerUserName { get; set; }
        public string TemplateOwnerUserCompany { get; set; }
        public string TemplateOwnerUserProfileImageUrl { get; set; }
        public string TemplateOwnerUserLocation { get; set; }
        public string TemplateOwnerUserHtmlUrl { get; set; }

        public DateTime TemplateDateUpdated { get; set; }

        public string TemplateSourceType { get; set; }
        public string TemplateSourceRootUrl { get; set; }
        public string TemplateSourceUrl { get; set; }
        public string TemplateSourceMetadataUrl { get; set; }
        public string TemplateSourceLicenseUrl { get; set; }
        public string TemplateSourceReadmeHtmlUrl { get; set; }

        public SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateType TemplateType { get; set; }
        /// <summary>
        /// Works the same way as ScopeString, but for TemplateType.
        /// </summary>
        public string TemplateTypeString
        {
            get { return TemplateType.ToString(); }
            set
            {
                ResourceTemplates.ResourceTemplateType val;
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out val))
                {
                    this.TemplateType = val;
                }
            }
        }

        /// <summary>
        /// Only this constructor sets the Unrestricted default. The mapping constructors do not
        /// chain to it, so their Scope starts at the enum's zero value unless Map sets it.
        /// </summary>
        public StoredTemplateDetails()
        {
            Scope = SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateScopeType.Unrestricted;
        }
        public StoredTemplateDetails(TemplateDetails details)
        {
            SelbeLix.Operations.Common.DataMapper.Map(details, this);
            // Set after Map, so each conversion from source details records the current UTC time
            // as the last sync, replacing any mapped value.
            this.LastSyncDateTime = DateTimeOffset.UtcNow;
        }
        public StoredTemplateDetails(IStoredTemplateDetails details)
        {
            // No sync time is stamped here; it is copied as mapped from the stored source.
            SelbeLix.Operations.Common.DataMapper.Map(details, this);
        }
    }
    public class TemplateDetails : ITemplateDetails
    {
        public string TemplateId { get; set; }

        public string TemplateName { get; set; }
        public string TemplateDescription { get; set; }
        public string TemplateSummary { get; set; }

        public string TemplateOwnerUserId { get; set; }

        public string TemplateOwnerUserName { get; set; }
        public string TemplateOwnerUserCompany { get; set; }
        public string TemplateOwnerUserProfileImageUrl { get; set; }
        public string TemplateOwnerUserLocation { get; set; }
        public string TemplateOwnerUserHtmlUrl { get; set; }

        public DateTime TemplateDateUpdated { get; set; }

        public string TemplateSourceType { get; set; }
        public string TemplateSourceRootUrl { get; set; }
        public string TemplateSourceUrl { get; set; }
        public string TemplateSourceMetadataUrl { get; set; }
        public string TemplateSourceLicenseUrl { get; set; }
        public string TemplateSourceReadmeHtmlUrl { get; set; }

        public SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateType TemplateType { get; set; }
        /// <summary>
        /// Same rule as in StoredTemplateDetails: blank or unknown text is ignored.
        /// </summary>
        public string TemplateTypeString
        {
            get { return TemplateType.ToString(); }
            set
            {
                ResourceTemplates.ResourceTemplateType val;
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out val))
                {
                    this.TemplateType = val;
                }
            }
        }


        public TemplateDetails()
        {
            // New source details default to ArmTemplate until TemplateTypeString or TemplateType
            // sets another type.
            TemplateType = SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates.ResourceTemplateType.ArmTemplate;
        }
    }
}
