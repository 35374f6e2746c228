/*
 * These are XmlSerializer contracts for task XML documents. Task is a standalone root whose
 * constructor fills every field except TaskId. The R-prefixed types nest into one tree rooted at
 * RTaskInfo, which holds task, associations and subTasks. subTasks in turn holds a subTask and
 * options, and options branch into restore and admin settings. Element and attribute names are
 * fixed by the attributes here rather than by property names. Every value is a string, so numbers
 * and flags are written exactly as the caller sets them, with no conversion or checking.
 */
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests
{
    /// <summary>
    /// The class name matches System.Threading.Tasks.Task, so a file that imports both namespaces
    /// must qualify one of them.
    /// </summary>
    [XmlRoot(ElementName = "task")]
    public class Task
    {
        /// <summary>
        /// XmlSerializer cannot build or read this type without a public parameterless constructor,
        /// so this one must stay even if nothing else calls it.
        /// </summary>
        public Task() { }

        /// <summary>
        /// Sets every property except TaskId. TaskId stays null, and XmlSerializer leaves null
        /// attributes out, so the written task element has no taskId attribute unless it is set
        /// afterwards.
        /// </summary>
        public Task(
            TaskFlags taskFlags, string initiatedFrom,
            string policyType, string sequenceNumber,
            string taskType)
        {
            TaskFlags = taskFlags;
            InitiatedFrom = initiatedFrom;
            PolicyType = policyType;
            SequenceNumber = sequenceNumber;
            TaskType = taskType;

        }

        [XmlElement(ElementName = "taskFlags")]
        public TaskFlags TaskFlags { get; set; }

        [XmlAttribute(AttributeName = "initiatedFrom")]
        public string InitiatedFrom { get; set; }

        [XmlAttribute(AttributeName = "policyType")]
        public string PolicyType { get; set; }

        [XmlAttribute(AttributeName = "sequenceNumber")]
        public string SequenceNumber { get; set; }

        [XmlAttribute(AttributeName = "taskId")]
        public string TaskId { get; set; }

        [XmlAttribute(AttributeName = "taskType")]
        public string TaskType { get; set; }
    }


    /// <summary>
    /// Only the disabled attribute is mapped; XmlSerializer ignores any other attributes on a
    /// taskFlags element when reading.
    /// </summary>
    [XmlRoot(ElementName = "taskFlags")]
    public class RTaskFlags
    {

        [XmlAttribute(AttributeName = "disabled")]
        public string Disabled { get; set; }
    }

    /// <summary>
    /// Uses the same task element name as Task but a different attribute set: it has no
    /// sequenceNumber or taskId, and it adds ownerName. This is the type RTaskInfo nests.
    /// </summary>
    [XmlRoot(ElementName = "task")]
    public class RTask
    {

        [XmlElement(ElementName = "taskFlags")]
        public RTaskFlags TaskFlags { get; set; }

        [XmlAttribute(AttributeName = "policyType")]
        public string PolicyType { get; set; }

        [XmlAttribute(AttributeName = "taskType")]
        public string TaskType { get; set; }

        [XmlAttribute(AttributeName = "initiatedFrom")]
        public string InitiatedFrom { get; set; }

        [XmlAttribute(AttributeName = "ownerName")]
        public string OwnerName { get; set; }
    }

    /// <summary>
    /// An XmlRoot name only applies when a type is serialized on its own. When RClient is nested in
    /// RAssociations, its element name comes from the XmlElement on that property.
    /// </summary>
    [XmlRoot(ElementName = "client")]
    public class RClient
    {

        [XmlAttribute(AttributeName = "clientId")]
        public string ClientId { get; set; }

        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }

        [XmlAttribute(AttributeName = "hostName")]
        public string HostName { get; set; }
    }

    [XmlRoot(ElementName = "associations")]
    public class RAssociations
    {

        /// <summary>
        /// Holds a single client element, because the property is one object rather than a list, so
        /// several clients under one associations element cannot be represented.
        /// </summary>
        [XmlElement(ElementName = "client")]
        public RClient RClient { get; set; }

        [XmlAttribute(AttributeName = "applicationId")]
        public string ApplicationId { get; set; }

        [XmlAttribute(AttributeName = "subclientId")]
        public string SubClientId { get; set; }

        [XmlAttribute(AttributeName = "backupsetId")]
        public string BackupsetId { get; set; }

        [XmlAttribute(AttributeName = "instanceId")]
        public string InstanceId { get; set; }

        [XmlAttribute(AttributeName = "commCellId")]
        public string CommCellId { get; set; }
    }

    [XmlRoot(ElementName = "subTask")]
    public class RSubTask
    {

        [XmlAttribute(AttributeName = "subTaskName")]
        public string SubTaskName { get; set; }

        [XmlAttribute(AttributeName = "subTaskType")]
        public string SubTaskType { get; set; }

        [XmlAttribute(AttributeName = "operationType")]
        public string OperationType { get; set; }
    }

    [XmlRoot(ElementName = "vCenterInstance")]
    public class RVCenterInstance
    {

        [XmlAttribute(AttributeName = "clientId")]
        public string ClientId { get; set; }

        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }

        [XmlAttribute(AttributeName = "instanceId")]
        public string InstanceId { get; set; }

        [XmlAttribute(AttributeName = "applicationId")]
        public string ApplicationId { get; set; }
    }

    [XmlRoot(ElementName = "userPassword")]
    public class RUserPassword
    {

        [XmlAttribute(AttributeName = "userName")]
        public string UserName { get; set; }
    }

    [XmlRoot(ElementName = "disks")]
    public class RDisks
    {
        /// <summary>
        /// The XML attribute is spelled Datastore while the property is DataStore. XML names are
        /// case-sensitive, so the attribute name given here, not the property name, decides what is
        /// read and written.
        /// </summary>
        [XmlAttribute(AttributeName = "Datastore")]
        public string DataStore { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
    }

    [XmlRoot(ElementName = "nics")]
    public class RNics
    {

        [XmlAttribute(AttributeName = "sourceNetwork")]
        public string SourceNetwork { get; set; }

        [XmlAttribute(AttributeName = "destinationNetwork")]
        public string DestinationNetwork { get; set; }
    }

    /// <summary>
    /// Holds one disks and one nics element, so a single options element carries one disk mapping
    /// and one network pair.
    /// </summary>
    [XmlRoot(ElementName = "advancedRestoreOptions")]
    public class RAdvancedRestoreOptions
    {

        [XmlElement(ElementName = "disks")]
        public RDisks RDisks { get; set; }

        [XmlElement(ElementName = "nics")]
        public RNics RNics { get; set; }

        [XmlAttribute(AttributeName = "addToFailoverCluster")]
        public string AddToFailoverCluster { get; set; }

        [XmlAttribute(AttributeName = "esxHost")]
        public string EsxHost { get; set; }

        [XmlAttribute(AttributeName = "resourcePoolPath")]
        public string ResourcePoolPath { get; set; }

        [XmlAttribute(AttributeName = "newName")]
        public string NewName { get; set; }

        /// <summary>
        /// This Datastore and the name below sit on the advancedRestoreOptions element itself. They
        /// are separate from the same-named attributes on its disks child, and each is filled on
        /// its own.
        /// </summary>
        [XmlAttribute(AttributeName = "Datastore")]
        public string Datastore { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "guid")]
        public string Guid { get; set; }
    }

    /// <summary>
    /// Groups the userPassword and advancedRestoreOptions children with restore flags, all written
    /// as attributes on one diskLevelVMRestoreOption element.
    /// </summary>
    [XmlRoot(ElementName = "diskLevelVMRestoreOption")]
    public class RDiskLevelVMRestoreOption
    {

        [XmlElement(ElementName = "userPassword")]
        public RUserPassword RUserPassword { get; set; }

        [XmlElement(ElementName = "advancedRestoreOptions")]
        public RAdvancedRestoreOptions RAdvancedRestoreOptions { get; set; }

        [XmlAttribute(AttributeName = "passUnconditionalOverride")]
        public string PassUnconditionalOverride { get; set; }

        [XmlAttribute(AttributeName = "useVcloudCredentials")]
        public string UseVcloudCredentials { get; set; }

        [XmlAttribute(AttributeName = "diskOption")]
        public string DiskOption { get; set; }

        [XmlAttribute(AttributeName = "powerOnVmAfterRestore")]
        public string PowerOnVmAfterRestore { get; set; }

        [XmlAttribute(AttributeName = "esxServerName")]
        public string EsxServerName { get; set; }

        [XmlAttribute(AttributeName = "transportMode")]
        public string TransportMode { get; set; }

        [XmlAttribute(AttributeName = "restoreToDefaultHost")]
        public string RestoreToDefaultHost { get; set; }
    }

    [XmlRoot(ElementName = "virtualServerRstOption")]
    public class RVirtualServerRstOption
    {

        /// <summary>
        /// The vCenterInstance element repeats client, instance and application ids that
        /// associations also carries. Nothing here links the two, so the caller must fill both.
        /// </summary>
        [XmlElement(ElementName = "vCenterInstance")]
        public RVCenterInstance RVCenterInstance { get; set; }

        [XmlElement(ElementName = "diskLevelVMRestoreOption")]
        public RDiskLevelVMRestoreOption RDiskLevelVMRestoreOption { get; set; }

        [XmlAttribute(AttributeName = "isDiskBrowse")]
        public string IsDiskBrowse { get; set; }

        [XmlAttribute(AttributeName = "viewType")]
        public string ViewType { get; set; }
    }

    [XmlRoot(ElementName = "volumeRstOption")]
    public class RVolumeRstOption
    {

        [XmlAttribute(AttributeName = "volumeLeveRestore")]
        public string VolumeLeveRestore { get; set; }

        [XmlAttribute(AttributeName = "volumeLevelRestoreType")]
        public string VolumeLevelRestoreType { get; set; }
    }

    [XmlRoot(ElementName = "copyPrecedence")]
    public class RCopyPrecedence
    {

        [XmlAttribute(AttributeName = "copyPrecedence")]
        public string CopyPrecedence { get; set; }
    }

    [XmlRoot(ElementName = "mediaOption")]
    public class RMediaOption
    {

        [XmlElement(ElementName = "copyPrecedence")]
        public RCopyPrecedence RCopyPrecedence { get; set; }
    }

    [XmlRoot(ElementName = "timeRange")]
    public class RTimeRange
    {

        /// <summary>
        /// The XML attribute name is literally _type_; Type is only the C# property name.
        /// </summary>
        [XmlAttribute(AttributeName = "_type_")]
        public string Type { get; set; }

        [XmlAttribute(AttributeName = "fromTime")]
        public string FromTime { get; set; }

        [XmlAttribute(AttributeName = "toTime")]
        public string ToTime { get; set; }
    }

    [XmlRoot(ElementName = "browseOption")]
    public class RBrowseOption
    {

        [XmlElement(ElementName = "mediaOption")]
        public RMediaOption RMediaOption { get; set; }

        /// <summary>
        /// Unlike its sibling children, backupset is a plain string. It is written as an element
        /// whose text is the value, not as an element with attributes.
        /// </summary>
        [XmlElement(ElementName = "backupset")]
        public string Backupset { get; set; }

        [XmlElement(ElementName = "timeRange")]
        public RTimeRange RTimeRange { get; set; }

        [XmlAttribute(AttributeName = "listMedia")]
        public string ListMedia { get; set; }

        [XmlAttribute(AttributeName = "useExactIndex")]
        public string UseExactIndex { get; set; }

        [XmlAttribute(AttributeName = "noImage")]
        public string NoImage { get; set; }

        /// <summary>
        /// fromTime and toTime also exist on the timeRange child. Both pairs are written
        /// independently when filled, and nothing here keeps them in step.
        /// </summary>
        [XmlAttribute(AttributeName = "fromTime")]
        public string FromTime { get; set; }

        [XmlAttribute(AttributeName = "commCellId")]
        public string CommCellId { get; set; }

        [XmlAttribute(AttributeName = "toTime")]
        public string ToTime { get; set; }
    }

    /// <summary>
    /// Every option is a string and is passed through as given; nothing in this type converts or
    /// validates the values.
    /// </summary>
    [XmlRoot(ElementName = "commonOptions")]
    public class RCommonOptions
    {

        [XmlAttribute(AttributeName = "clusterDBBackedup")]
        public string ClusterDBBackedup { get; set; }

        [XmlAttribute(AttributeName = "isFromBrowseBackup")]
        public string IsFromBrowseBackup { get; set; }

        [XmlAttribute(AttributeName = "preserveLevel")]
        public string PreserveLevel { get; set; }

        [XmlAttribute(AttributeName = "stripLevelType")]
        public string StripLevelType { get; set; }

        [XmlAttribute(AttributeName = "restoreACLs")]
        public string RestoreACLs { get; set; }

        [XmlAttribute(AttributeName = "stripLevel")]
        public string StripLevel { get; set; }

        [XmlAttribute(AttributeName = "overwriteFiles")]
        public string OverwriteFiles { get; set; }

        [XmlAttribute(AttributeName = "unconditionalOverwrite")]
        public string UnconditionalOverwrite { get; set; }

        [XmlAttribute(AttributeName = "detectRegularExpression")]
        public string DetectRegularExpression { get; set; }
    }

    [XmlRoot(ElementName = "destClient")]
    public class RDestClient
    {

        [XmlAttribute(AttributeName = "clientId")]
        public string ClientId { get; set; }

        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }
    }

    [XmlRoot(ElementName = "destination")]
    public class RDestination
    {

        [XmlElement(ElementName = "destClient")]
        public RDestClient RDestClient { get; set; }

        [XmlAttribute(AttributeName = "isLegalHold")]
        public string IsLegalHold { get; set; }

        [XmlAttribute(AttributeName = "inPlace")]
        public string InPlace { get; set; }
    }

    [XmlRoot(ElementName = "sourceItem")]
    public class RSourceItem
    {

        [XmlAttribute(AttributeName = "val")]
        public string Val { get; set; }
    }

    /// <summary>
    /// Only one sourceItem fits under fileOption, because the property is a single object rather
    /// than a list.
    /// </summary>
    [XmlRoot(ElementName = "fileOption")]
    public class RFileOption
    {

        [XmlElement(ElementName = "sourceItem")]
        public RSourceItem RSourceItem { get; set; }
    }

    /// <summary>
    /// A null child property is left out of the output, since XmlSerializer skips null elements by
    /// default. A restore can therefore fill only the branches it needs.
    /// </summary>
    [XmlRoot(ElementName = "restoreOptions")]
    public class RRestoreOptions
    {

        [XmlElement(ElementName = "virtualServerRstOption")]
        public RVirtualServerRstOption RVirtualServerRstOption { get; set; }

        [XmlElement(ElementName = "volumeRstOption")]
        public RVolumeRstOption RVolumeRstOption { get; set; }

        [XmlElement(ElementName = "browseOption")]
        public RBrowseOption RBrowseOption { get; set; }

        [XmlElement(ElementName = "commonOptions")]
        public RCommonOptions RCommonOptions { get; set; }

        [XmlElement(ElementName = "destination")]
        public RDestination RDestination { get; set; }

        [XmlElement(ElementName = "fileOption")]
        public RFileOption RFileOption { get; set; }

        [XmlAttribute(AttributeName = "restoreACLsType")]
        public string RestoreACLsType { get; set; }
    }

    [XmlRoot(ElementName = "updateOption")]
    public class RUpdateOption
    {

        [XmlAttribute(AttributeName = "invokeLevel")]
        public string InvokeLevel { get; set; }
    }

    /// <summary>
    /// adminOpts carries only updateOption with its invokeLevel attribute.
    /// </summary>
    [XmlRoot(ElementName = "adminOpts")]
    public class RAdminOpts
    {

        [XmlElement(ElementName = "updateOption")]
        public RUpdateOption RUpdateOption { get; set; }
    }

    [XmlRoot(ElementName = "options")]
    public class ROptions
    {

        [XmlElement(ElementName = "restoreOptions")]
        public RRestoreOptions RRestoreOptions { get; set; }

        [XmlElement(ElementName = "adminOpts")]
        public RAdminOpts RAdminOpts { get; set; }
    }

    /// <summary>
    /// Despite the plural element name, this holds exactly one subTask and one options element.
    /// </summary>
    [XmlRoot(ElementName = "subTasks")]
    public class RSubTasks
    {

        [XmlElement(ElementName = "subTask")]
        public RSubTask RSubTask { get; set; }

        [XmlElement(ElementName = "options")]
        public ROptions ROptions { get; set; }
    }

    /// <summary>
    /// Top of the nested tree. Serializing an RTaskInfo writes a taskInfo element that contains
    /// whichever of task, associations and subTasks are non-null.
    /// </summary>
    [XmlRoot(ElementName = "taskInfo")]
    public class RTaskInfo
    {
        [XmlElement(ElementName = "task")]
        public RTask RTask { get; set; }

        [XmlElement(ElementName = "associations")]
        public RAssociations RAssociations { get; set; }

        [XmlElement(ElementName = "subTasks")]
        public RSubTasks RSubTasks { get; set; }
    }
}
