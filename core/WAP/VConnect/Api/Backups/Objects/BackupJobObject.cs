/*
 * Describes one object attached to a backup job, such as a folder or machine, with its location,
 * inclusion and exclusion flags, and a JobId Guid for the owning job.
 */
using System;

namespace SelbeLix.WAP.VConnect.Api.Backups.Objects
{
    public class BackupJobObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        public string Type { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Size arrives as preformatted text, not a number, so it can't be summed or compared
        /// without parsing.
        /// </summary>
        public string ApproxSizeString { get; set; }
        public Guid JobId { get; set; }
        public bool IsFolder { get; set; }
        public bool IsIncluded { get; set; }

        public bool IsVssChild { get; set; }
        public bool IsExcludeDisksChild { get; set; }
        public bool IsExcluded { get; set; }
        public bool IsExtended { get; set; }

        public string PolicyType { get; set; }
        public bool UpdateConfig { get; set; }

        public string Role { get; set; }
        public string ObjectId { get; set; }
        public string ObjectRef { get; set; }
    }
}
