/*
 * Json.NET binding for a detailed volume list. The "volumes" array becomes Volume items, each with
 * status, size, zone, host, tenant and user ids, attachments, metadata and, for volumes built from
 * an image, that image's metadata. Keys with colon prefixes such as "os-vol-host-attr:host" bind
 * only because JsonProperty spells out the full key. Several fields are typed as object so null or
 * any JSON shape is accepted. Others that look numeric or boolean, such as bootable and the image
 * metadata sizes, are kept as strings.
 */
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    public class OpenStackVolumeDetail
    {
        [JsonProperty("volumes")]
        public List<Volume> Volumes { get; set; }
    }
    public class Attachment
    {
        [JsonProperty("server_id")]
        public string ServerId { get; set; }

        [JsonProperty("attachment_id")]
        public string AttachmentId { get; set; }

        /// <summary>
        /// The attach time stays a raw string and is not parsed into a date.
        /// </summary>
        [JsonProperty("attached_at")]
        public string AttachedAt { get; set; }

        /// <summary>
        /// Typed as object, so a null or any other JSON value is accepted.
        /// </summary>
        [JsonProperty("host_name")]
        public object HostName { get; set; }

        [JsonProperty("volume_id")]
        public string VolumeId { get; set; }

        [JsonProperty("device")]
        public string Device { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
    /// <summary>
    /// Only "attached_mode" is bound; other metadata keys are ignored under Json.NET's default
    /// settings.
    /// </summary>
    public class Metadata
    {
        [JsonProperty("attached_mode")]
        public string AttachedMode { get; set; }
    }

    public class VolumeImageMetadata
    {
        [JsonProperty("checksum")]
        public string CheckSum { get; set; }

        /// <summary>
        /// The RAM, disk and size values here are strings, so any numeric use needs a parse first.
        /// </summary>
        [JsonProperty("min_ram")]
        public string MinRam { get; set; }

        [JsonProperty("disk_format")]
        public string DiskFormat { get; set; }

        [JsonProperty("image_name")]
        public string ImageName { get; set; }

        [JsonProperty("image_id")]
        public string ImageId { get; set; }

        [JsonProperty("container_format")]
        public string ContainerFormat { get; set; }

        [JsonProperty("min_disk")]
        public string MinDisk { get; set; }

        [JsonProperty("size")]
        public string Size { get; set; }
    }

    public class Volume
    {
        [JsonProperty("migration_status")]
        public object MigrationStatus { get; set; }

        /// <summary>
        /// One entry per attachment record; the list stays null when the key is absent.
        /// </summary>
        [JsonProperty("attachments")]
        public List<Attachment> Attachments { get; set; }

        [JsonProperty("availability_zone")]
        public string AvailabilityZone { get; set; }

        /// <summary>
        /// The full prefixed key must match exactly, or the host stays null.
        /// </summary>
        [JsonProperty("os-vol-host-attr:host")]
        public string Host { get; set; }

        /// <summary>
        /// A missing "encrypted" key leaves this false, the bool default, as with MultiAttach.
        /// </summary>
        [JsonProperty("encrypted")]
        public bool Encrypted { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("replication_status")]
        public object ReplicationStatus { get; set; }

        [JsonProperty("snapshot_id")]
        public object SnapshotId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Size is an int here, unlike VolumeImageMetadata.Size, which is a string.
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("os-vol-tenant-attr:tenant_id")]
        public string TenantId { get; set; }

        /// <summary>
        /// Typed as object, like the other migration, replication, snapshot and source fields, so
        /// any JSON value binds.
        /// </summary>
        [JsonProperty("os-vol-mig-status-attr:migstat")]
        public object VolumeMigrationStatus { get; set; }

        [JsonProperty("metadata")]
        public Metadata MetaData { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("volume_image_metadata")]
        public VolumeImageMetadata VolumeImageMetadata { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("multiattach")]
        public bool MultiAttach { get; set; }

        [JsonProperty("source_volid")]
        public object SourceVolumeId { get; set; }

        [JsonProperty("consistencygroup_id")]
        public object ConsistencyGroupId { get; set; }

        [JsonProperty("os-vol-mig-status-attr:name_id")]
        public object NameId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Bound as a string rather than a bool, so the value is kept as text and must be compared
        /// as a string.
        /// </summary>
        [JsonProperty("bootable")]
        public string Bootable { get; set; }

        /// <summary>
        /// Creation and update times are kept as unparsed strings.
        /// </summary>
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("volume_type")]
        public string VolumeType { get; set; }
    }
}
