/*
 * Json.NET shapes for the properties of one Commvault storage policy: its name and id, plus a list
 * of copies. Each Copy carries a type and flag numbers, retention rules, its own copy id and name,
 * and the drive pool, library and global policy it refers to. Those last three each come as a name
 * and id pair.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultGetStoragePolicyProperties
    {
        [JsonProperty("storagePolicy")]
        public StoragePolicy StoragePolicy { get; set; }

        /// <summary>
        /// Copy is null when the reply has no copy array.
        /// </summary>
        [JsonProperty("copy")]
        public IList<Copy> Copy { get; set; }

    }

    public class StoragePolicy
    {
        [JsonProperty("storagePolicyName")]
        public string StoragePolicyName { get; set; }

        [JsonProperty("storagePolicyId")]
        public int StoragePolicyId { get; set; }
    }

    public class Copy
    {
        [JsonProperty("copyType")]
        public int CopyType { get; set; }

        /// <summary>
        /// Active and IsDefault are read as integers, not booleans, so they are compared as
        /// numbers.
        /// </summary>
        [JsonProperty("active")]
        public int Active { get; set; }

        [JsonProperty("isDefault")]
        public int IsDefault { get; set; }

        [JsonProperty("retentionRules")]
        public RetentionRules RetentionRules { get; set; }

        [JsonProperty("StoragePolicyCopy")]
        public StoragePolicyCopy StoragePolicyCopy { get; set; }

        [JsonProperty("drivePool")]
        public DrivePool DrivePool { get; set; }

        [JsonProperty("library")]
        public Library Library { get; set; }


        [JsonProperty("useGlobalPolicy")]
        public UseGlobalPolicy UseGlobalPolicy { get; set; }
    }

    /// <summary>
    /// Two C# names differ from their JSON keys: BackupCycles reads retainBackupDataForCycles and
    /// BackupDays reads retainBackupDataForDays. Search by the JSON key when matching a reply.
    /// </summary>
    public class RetentionRules
    {
        [JsonProperty("retainBackupDataForCycles")]
        public int BackupCycles { get; set; }

        [JsonProperty("jobs")]
        public int Jobs { get; set; }

        [JsonProperty("retainArchiverDataForDays")]
        public int RetainArchiverDataForDays { get; set; }

        [JsonProperty("retainBackupDataForDays")]
        public int BackupDays { get; set; }
    }

    public class StoragePolicyCopy
    {
        [JsonProperty("copyId")]
        public int CopyId { get; set; }

        [JsonProperty("copyName")]
        public string CopyName { get; set; }
    }

    public class DrivePool
    {
        [JsonProperty("drivePoolName")]
        public string DrivePoolName { get; set; }

        [JsonProperty("drivePoolId")]
        public int DrivePoolId { get; set; }
    }

    public class Library
    {
        [JsonProperty("libraryName")]
        public string LibraryName { get; set; }

        [JsonProperty("libraryId")]
        public int LibraryId { get; set; }
    }

    /// <summary>
    /// Same name and id pair as StoragePolicy, read from the useGlobalPolicy key of a copy.
    /// </summary>
    public class UseGlobalPolicy
    {
        [JsonProperty("storagePolicyName")]
        public string StoragePolicyName { get; set; }

        [JsonProperty("storagePolicyId")]
        public int StoragePolicyId { get; set; }
    }
}
