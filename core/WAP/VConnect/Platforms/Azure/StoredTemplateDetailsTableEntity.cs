/*
 * Azure Table Storage entity that stores template details, built from a TemplateDetails object or
 * refreshed from another IStoredTemplateDetails through DataMapper. Enum properties are mirrored
 * by string properties that round-trip through Enum.TryParse. Keys derived from the template
 * source type and id are sanitized into table-safe strings of 3 to 63 characters.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Text.RegularExpressions;

using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.TemplateDetails;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    public class StoredTemplateDetailsTableEntity : TableEntity,
        IStoredTemplateDetails
    {
        public string TemplateId { get; set; }
        public string StoredTemplateContainerName { get; set; }
        public string StoredTemplateContentDownloadUrl { get; set; }
        public string StoredTemplateParametersDownloadUrl { get; set; }
        public string StoredTemplateReadmeHtmlUrl { get; set; }
        public string StoredTemplateLicenseUrl { get; set; }

        public ResourceTemplateScopeType Scope { get; set; }
        /// <summary>
        /// String form of Scope; an empty or unparsable value leaves Scope unchanged rather than
        /// throwing, and parsing is case-sensitive.
        /// </summary>
        public string ScopeString
        {
            get
            {
                return Scope.ToString();
            }
            set
            {
                ResourceTemplateScopeType v;
                if (!string.IsNullOrEmpty(value) &&
                    Enum.TryParse<ResourceTemplateScopeType>(value, out v))
                {
                    Scope = v;
                }
            }
        }
        public string ScopeId { get; set; }
        // Columns of the ARM template repository table (partition: Company, row: ResourceName).
        public string Company { get; set; }
        public string ResourceName { get; set; }
        public string TemplateJson { get; set; }
        public string Description { get; set; }
        public string TemplateParametersDefinition { get; set; }
        public string SubCategory { get; set; }

        public DateTimeOffset LastSyncDateTime { get; set; }
        /// <summary>
        /// For disabling and hiding;
        /// </summary>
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

        public ResourceTemplateType TemplateType { get; set; }
        /// <summary>
        /// Follows the same pattern as ScopeString: empty or invalid input keeps the current
        /// TemplateType.
        /// </summary>
        public string TemplateTypeString
        {
            get
            {
                return TemplateType.ToString();
            }
            set
            {
                ResourceTemplateType v;
                if (!string.IsNullOrEmpty(value) &&
                    Enum.TryParse<ResourceTemplateType>(value, out v))
                {
                    TemplateType = v;
                }
            }
        }

        public StoredTemplateDetailsTableEntity()
        {
            // Scope starts as UnSpecified, so an absent or invalid ScopeString keeps that value.
            Scope = ResourceTemplateScopeType.UnSpecified;
        }

        public StoredTemplateDetailsTableEntity(TemplateDetails details)
        {
            // Mapping runs first, so the keys and sync time set after it are not overwritten by
            // mapped values.
            DataMapper.Map<TemplateDetails, StoredTemplateDetailsTableEntity>(details, this);
            this.PartitionKey = GetSanitizedKey(details.TemplateSourceType);
            this.RowKey = GetSanitizedKey(details.TemplateId);
            this.LastSyncDateTime = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Override previous version 
        /// </summary>
        public void Update(IStoredTemplateDetails storedDetails)
        {
            // The ETag is saved and restored around the mapping, so the entity keeps its own ETag
            // whatever the source carries.
            var currEtag = this.ETag;
            DataMapper.Map<IStoredTemplateDetails, StoredTemplateDetailsTableEntity>(storedDetails, this);
            this.ETag = currEtag;
        }

        /// <summary>
        /// A null key throws from Regex.Replace. The key has control characters, ?, /, \ and #
        /// replaced with '-', runs of dashes collapsed, 'x' padding up to 3 characters, and
        /// truncation to 63. For example, "a//b" becomes "a--b" and then "a-b"; "ab" becomes "abx";
        /// a 70-character key keeps its first 63.
        /// </summary>
        public static string GetSanitizedKey(string key)
        {
            var v = Regex.Replace(key, @"[\u0000-\u001F\?\/\\#\t\n\r]", "-", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"[-]{2,}", "-", RegexOptions.IgnoreCase); // Remove -- or more occurances as not allowed in table

            // CLOUDWAP-22: PartitionKey can not be empty and should be atleast 3 chars; pad value with x if less than 3 chars
            if (v.Length < 3)
            {
                // For example, "z" needs two pads and becomes "zxx".
                v += new string('x', 3 - v.Length);
            }

            // RowKey: An entity's row key is its unique identifier within a partition. Keys may have a maximum length of 1 KB.
            if (v.Length > 63)
            {
                // Truncation runs after collapsing and padding, so the result length always falls
                // between 3 and 63.
                v = v.Substring(0, 63);
            }
            return v;
        }
    }
}
