/*
 * Defines the XML request bodies for creating backup sets and subclients, enabling or disabling
 * subclients, and adding to or replacing a subclient's VM content. Each body is a tree of small
 * classes whose properties become child elements or attributes. Every class in the create and
 * enable/disable trees has a parameterless constructor for XmlSerializer, plus convenience
 * constructors that fill it from the leaves up. The add-content and replace-content trees are
 * filled through their setters.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

// Written from their callers (CommvaultClient, CreateCommvaultBackupJob, CommvaultBackupSchedulesService,
// CommvaultForHyperV/VMwareBackups, VMwareBackupVMListUpdater): the XML bodies posted to the Commvault
// /Backupset and /Subclient resources. Element and attribute names follow the callers' argument names.
// Root elements are the class names (XmlSerializer default).
namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests
{
    /// <summary>
    /// Body of POST /Backupset: the backup set to create, named by its entity.
    /// </summary>
    public class AppCreateBackupset
    {
        [XmlElement(ElementName = "association")]
        public RequestAssociation Association { get; set; }

        public AppCreateBackupset() { }

        /// <summary>
        /// Callers build this tree from the leaf up: RequestEntity first, then RequestAssociation,
        /// then this body.
        /// </summary>
        public AppCreateBackupset(RequestAssociation association)
        {
            this.Association = association;
        }
    }

    public class RequestAssociation
    {
        [XmlElement(ElementName = "entity")]
        public RequestEntity Entity { get; set; }

        public RequestAssociation() { }

        public RequestAssociation(RequestEntity entity)
        {
            this.Entity = entity;
        }
    }

    /// <summary>
    /// A backup set's place: application, client, instance (the VM platform) and its name.
    /// </summary>
    public class RequestEntity
    {
        [XmlAttribute(AttributeName = "applicationId")]
        public string ApplicationId { get; set; }

        [XmlAttribute(AttributeName = "backupsetName")]
        public string BackupsetName { get; set; }

        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }

        [XmlAttribute(AttributeName = "instanceName")]
        public string InstanceName { get; set; }

        public RequestEntity() { }

        /// <summary>
        /// The platform argument is written as the instanceName attribute; all four values end up
        /// as attributes of one entity element.
        /// </summary>
        public RequestEntity(string applicationId, string backupsetName, string clientName, string platform)
        {
            this.ApplicationId = applicationId;
            this.BackupsetName = backupsetName;
            this.ClientName = clientName;
            this.InstanceName = platform;
        }
    }

    /// <summary>
    /// Body of POST /Subclient: the subclient's entity, its common properties and the VMs it holds.
    /// </summary>
    public class AppCreateSubClientRequest
    {
        [XmlElement(ElementName = "subClientProperties")]
        public SubClientProperties SubClientProperties { get; set; }

        public AppCreateSubClientRequest() { }

        public AppCreateSubClientRequest(SubClientProperties subClientProperties)
        {
            this.SubClientProperties = subClientProperties;
        }
    }

    public class SubClientProperties
    {
        [XmlElement(ElementName = "subClientEntity")]
        public SubClientEntity SubClientEntity { get; set; }

        [XmlElement(ElementName = "commonProperties")]
        public CommonProperties CommonProperties { get; set; }

        /// <summary>
        /// When this is left null, XmlSerializer writes no vmContent element, since it skips null
        /// reference-type members.
        /// </summary>
        [XmlElement(ElementName = "vmContent")]
        public VmContent VmContent { get; set; }

        /// <summary>
        /// What the subclient backs up of each VM (the callers send "Disks").
        /// </summary>
        [XmlElement(ElementName = "vmBackupType")]
        public string VmBackupType { get; set; }

        public SubClientProperties() { }

        /// <summary>
        /// The arguments come in a different order (common, entity, content, type) from the
        /// property declarations, so positional calls must follow this signature.
        /// </summary>
        public SubClientProperties(CommonProperties commonProperties, SubClientEntity subClientEntity, VmContent vmContent, string vmBackupType)
        {
            this.CommonProperties = commonProperties;
            this.SubClientEntity = subClientEntity;
            this.VmContent = vmContent;
            this.VmBackupType = vmBackupType;
        }
    }

    public class SubClientEntity
    {
        [XmlAttribute(AttributeName = "applicationId")]
        public string ApplicationId { get; set; }

        [XmlAttribute(AttributeName = "backupsetName")]
        public string BackupsetName { get; set; }

        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }

        [XmlAttribute(AttributeName = "instanceName")]
        public string InstanceName { get; set; }

        [XmlAttribute(AttributeName = "subclientName")]
        public string SubclientName { get; set; }

        public SubClientEntity() { }

        /// <summary>
        /// Same mapping as RequestEntity, with the subclient name added; platform again becomes
        /// instanceName.
        /// </summary>
        public SubClientEntity(string applicationId, string backupsetName, string clientName, string platform, string subclientName)
        {
            this.ApplicationId = applicationId;
            this.BackupsetName = backupsetName;
            this.ClientName = clientName;
            this.InstanceName = platform;
            this.SubclientName = subclientName;
        }

        /// <summary>
        /// The entity of a subclient read back from Commvault.
        /// </summary>
        public SubClientEntity(CommvaultEntity entity)
            : this(entity.ApplicationId.ToString(), entity.BackupsetName, entity.ClientName, entity.InstanceName, entity.SubClientName)
        {
        }
    }

    /// <summary>
    /// A subclient's description and storage policy on creation, or its activity state ("2" enabled,
    /// "1" disabled) on update.
    /// </summary>
    public class CommonProperties
    {
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }

        [XmlElement(ElementName = "storageDevice")]
        public StorageDevice StorageDevice { get; set; }

        /// <summary>
        /// Each constructor leaves the other fields null, and null elements are not written. A
        /// creation body therefore carries only description and storageDevice, and an update body
        /// carries only activityControlState.
        /// </summary>
        [XmlElement(ElementName = "activityControlState")]
        public string ActivityControlState { get; set; }

        public CommonProperties() { }

        public CommonProperties(string description, StorageDevice storageDevice)
        {
            this.Description = description;
            this.StorageDevice = storageDevice;
        }

        public CommonProperties(string activityControlState)
        {
            this.ActivityControlState = activityControlState;
        }
    }

    public class StorageDevice
    {
        [XmlElement(ElementName = "dataBackupStoragePolicy")]
        public DataBackupStoragePolicy DataBackupStoragePolicy { get; set; }

        public StorageDevice() { }

        public StorageDevice(DataBackupStoragePolicy dataBackupStoragePolicy)
        {
            this.DataBackupStoragePolicy = dataBackupStoragePolicy;
        }
    }

    public class DataBackupStoragePolicy
    {
        /// <summary>
        /// The policy is sent by id only, as an attribute of the dataBackupStoragePolicy element.
        /// </summary>
        [XmlAttribute(AttributeName = "storagePolicyId")]
        public string StoragePolicyId { get; set; }

        public DataBackupStoragePolicy() { }

        public DataBackupStoragePolicy(string storagePolicyId)
        {
            this.StoragePolicyId = storagePolicyId;
        }
    }

    /// <summary>
    /// The VMs of a new subclient, one child each.
    /// </summary>
    public class VmContent
    {
        /// <summary>
        /// With no XmlArray attribute, the list is written as repeated children elements directly
        /// under vmContent, one per VM. The initializer keeps it non-null, so an empty list writes
        /// no children rather than failing.
        /// </summary>
        [XmlElement(ElementName = "children")]
        public List<Child> Child { get; set; } = new List<Child>();
    }

    public class Child
    {
        [XmlAttribute(AttributeName = "displayName")]
        public string DisplayName { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        [XmlAttribute(AttributeName = "equalsOrNotEquals")]
        public string EqualsOrNotEquals { get; set; }

        public Child() { }

        /// <summary>
        /// A child names its VM by name and display name; type and equalsOrNotEquals are written
        /// exactly as passed.
        /// </summary>
        public Child(string displayName, string name, string type, string equalsOrNotEquals)
        {
            this.DisplayName = displayName;
            this.Name = name;
            this.Type = type;
            this.EqualsOrNotEquals = equalsOrNotEquals;
        }
    }

    /// <summary>
    /// Body of POST /Subclient/{id} that turns a subclient's backups on or off.
    /// </summary>
    public class AppUpdateSubClientRequest
    {
        /// <summary>
        /// The update body reuses SubClientEntity from the create body, so the subclient is
        /// addressed by the same five attributes.
        /// </summary>
        [XmlElement(ElementName = "subClientProperties")]
        public UpdateSubClientProperties SubClientProperties { get; set; }

        public AppUpdateSubClientRequest() { }

        public AppUpdateSubClientRequest(UpdateSubClientProperties subClientProperties)
        {
            this.SubClientProperties = subClientProperties;
        }
    }

    public class UpdateSubClientProperties
    {
        [XmlElement(ElementName = "subClientEntity")]
        public SubClientEntity SubClientEntity { get; set; }

        [XmlElement(ElementName = "commonProperties")]
        public CommonProperties CommonProperties { get; set; }

        public UpdateSubClientProperties() { }

        /// <summary>
        /// As with SubClientProperties, common properties come before the entity in the arguments.
        /// </summary>
        public UpdateSubClientProperties(CommonProperties commonProperties, SubClientEntity subClientEntity)
        {
            this.CommonProperties = commonProperties;
            this.SubClientEntity = subClientEntity;
        }
    }

    /// <summary>
    /// Body of POST /Subclient/{id} that adds VMs to a subclient's content.
    /// </summary>
    public class CommvaultUpdateSubClientPropertiesXmlReq
    {
        [XmlElement(ElementName = "association")]
        public SubAssociation SubAssociation { get; set; }

        [XmlElement(ElementName = "subClientProperties")]
        public SubSubClientProperties SubSubClientProperties { get; set; }
    }

    public class SubAssociation
    {
        [XmlElement(ElementName = "entity")]
        public SubEntity SubEntity { get; set; }
    }

    public class SubEntity
    {
        /// <summary>
        /// This body names the application through an appName attribute, where the create bodies
        /// use applicationId.
        /// </summary>
        [XmlAttribute(AttributeName = "appName")]
        public string SubAppName { get; set; }

        [XmlAttribute(AttributeName = "instanceName")]
        public string SubInstanceName { get; set; }

        [XmlAttribute(AttributeName = "backupsetName")]
        public string SubBackupsetName { get; set; }

        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }

        [XmlAttribute(AttributeName = "subclientName")]
        public string SubClientName { get; set; }
    }

    public class SubSubClientProperties
    {
        /// <summary>
        /// Sent as text exactly as the caller sets it; nothing here checks its value.
        /// </summary>
        [XmlElement(ElementName = "vmContentOperationType")]
        public string SubVmContentOperationType { get; set; }

        [XmlElement(ElementName = "vmContent")]
        public SubVmContent SubVmContent { get; set; }
    }

    public class SubVmContent
    {
        /// <summary>
        /// Not initialized, so a body with no list assigned writes no children elements at all.
        /// </summary>
        [XmlElement(ElementName = "children")]
        public List<SubChildren> SubChildren { get; set; }
    }

    public class SubChildren
    {
        [XmlAttribute(AttributeName = "displayName")]
        public string SubDisplayName { get; set; }

        /// <summary>
        /// These children address a VM by an id attribute, where the subclient creation children
        /// carry a name.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        [XmlAttribute(AttributeName = "equalsOrNotEquals")]
        public string SubEqualsOrNotEquals { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public string SubType { get; set; }
    }

    /// <summary>
    /// Body of PUT /Subclient/{id}/content: the subclient's whole VM content.
    /// </summary>
    [XmlRoot(ElementName = "vmContent")]
    public class CommvaultPutVMContent
    {
        /// <summary>
        /// The XmlRoot renames the root to vmContent, so this body is a bare vmContent element with
        /// one children element per VM; an empty list writes an empty vmContent.
        /// </summary>
        [XmlElement(ElementName = "children")]
        public List<SubChildren> Children { get; set; } = new List<SubChildren>();
    }
}
