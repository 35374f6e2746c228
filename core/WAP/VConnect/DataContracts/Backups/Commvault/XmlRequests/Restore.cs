/*
 * Models a restore request as a tree of XmlSerializer-mapped classes rooted at
 * TMMsg_CreateTaskReq. The root holds taskInfo, which joins a task header, associations naming the
 * source client and sub-client, and subTasks. subTasks holds one subTask plus options, and
 * options' restoreOptions gathers virtual-server, volume, browse, common, destination and file
 * options. A caller builds the tree bottom-up, passing finished children into each parent's
 * constructor. Ids taken from a CommvaultEntity go through ToString, other values are copied
 * unchecked, and null members are omitted.
 */
using System;
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests
{
    /// <summary>
    /// This is the top-level object handed to the serializer, so here XmlRoot does fix the document
    /// element name.
    /// </summary>
    [XmlRoot(ElementName = "TMMsg_CreateTaskReq")]
    public class CommvaultRestoreXmlReq
    {
        [XmlElement(ElementName = "taskInfo")]
        public RestoreTaskInfo RestoreTaskInfo { get; set; }

        public CommvaultRestoreXmlReq()
        {
        }

        /// <summary>
        /// Stores the caller's taskInfo object itself, so later changes to that object still appear
        /// when the request is serialized.
        /// </summary>
        public CommvaultRestoreXmlReq(RestoreTaskInfo restoreTaskInfo)
        {
            this.RestoreTaskInfo = restoreTaskInfo;
        }
    }

    [XmlRoot(ElementName = "taskInfo")]
    public class RestoreTaskInfo
    {
        [XmlElement(ElementName = "task")]
        public RestoreTask RestoreTask { get; set; }
        
        [XmlElement(ElementName = "associations")]
        public RestoreAssociations RestoreAssociations { get; set; }
       
        [XmlElement(ElementName = "subTasks")]
        public RestoreSubTasks RestoreSubTasks { get; set; }

        public RestoreTaskInfo()
        {
        }

        /// <summary>
        /// No null checks: any null child is accepted and simply left out of taskInfo when
        /// serialized.
        /// </summary>
        public RestoreTaskInfo(RestoreTask restoreTask, RestoreAssociations restoreAssociations, RestoreSubTasks restoreSubTasks)
        {
            this.RestoreTask = restoreTask;
            this.RestoreAssociations = restoreAssociations;
            this.RestoreSubTasks = restoreSubTasks;
        }
    }

    [XmlRoot(ElementName = "task")]
    public class RestoreTask
    {
        [XmlAttribute(AttributeName = "policyType")]
        public string PolicyType { get; set; }

        [XmlAttribute(AttributeName = "taskType")]
        public string TaskType { get; set; }

        [XmlAttribute(AttributeName = "initiatedFrom")]
        public string InitiatedFrom { get; set; }

        [XmlAttribute(AttributeName = "ownerName")]
        public string OwnerName { get; set; }

        public RestoreTask()
        {
        }

        /// <summary>
        /// The four header attributes are set positionally, with policyType first and ownerName
        /// last; all are strings, so a swapped argument is not caught.
        /// </summary>
        public RestoreTask(string policyType, string taskType, string initiatedFrom, string ownerName)
        {
            this.PolicyType = policyType;
            this.TaskType = taskType;
            this.InitiatedFrom = initiatedFrom;
            this.OwnerName = ownerName;
        }
    }

    [XmlRoot(ElementName = "associations")]
    public class RestoreAssociations
    {
        [XmlElement(ElementName = "client")]
        public RestoreClient RestoreClient { get; set; }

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

        public RestoreAssociations()
        {
        }

        /// <summary>
        /// Four ids come from subClientEntity, and only the commCell id is passed separately. A
        /// null subClientEntity throws NullReferenceException on the first id access, while a null
        /// restoreClient only drops the client element.
        /// </summary>
        public RestoreAssociations(RestoreClient restoreClient, CommvaultEntity subClientEntity, string commCellId)
        {
            this.RestoreClient = restoreClient;
            // Each id is converted with ToString, so the attribute text is exactly what that
            // value's ToString returns.
            this.ApplicationId = subClientEntity.ApplicationId.ToString();
            this.SubClientId = subClientEntity.SubClientId.ToString();
            this.BackupsetId = subClientEntity.BackupsetId.ToString();
            this.InstanceId = subClientEntity.InstanceId.ToString();
            this.CommCellId = commCellId;
        }
    }

    [XmlRoot(ElementName = "client")]
    public class RestoreClient
    {
        [XmlAttribute(AttributeName = "clientId")]
        public string ClientId { get; set; }

        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }

        [XmlAttribute(AttributeName = "hostName")]
        public string HostName { get; set; }

        public RestoreClient()
        {
        }

        /// <summary>
        /// Order is id, name, then host name, all strings stored as given.
        /// </summary>
        public RestoreClient(string clientId, string clientName, string hostName)
        {
            this.ClientId = clientId;
            this.ClientName = clientName;
            this.HostName = hostName;
        }
    }

    [XmlRoot(ElementName = "subTasks")]
    public class RestoreSubTasks
    {
        /// <summary>
        /// A single subTask object and a single options object, so this model produces exactly one
        /// of each under subTasks.
        /// </summary>
        [XmlElement(ElementName = "subTask")]
        public RestoreSubTask RestoreSubTask { get; set; }

        [XmlElement(ElementName = "options")]
        public RestoredOptions RestoredOptions { get; set; }

        public RestoreSubTasks()
        {
        }

        public RestoreSubTasks(RestoreSubTask restoreSubTask, RestoredOptions restoredOptions)
        {
            this.RestoreSubTask = restoreSubTask;
            this.RestoredOptions = restoredOptions;
        }
    }

    [XmlRoot(ElementName = "subTask")]
    public class RestoreSubTask
    {
        [XmlAttribute(AttributeName = "subTaskName")]
        public string SubTaskName { get; set; }

        [XmlAttribute(AttributeName = "subTaskType")]
        public string SubTaskType { get; set; }

        [XmlAttribute(AttributeName = "operationType")]
        public string OperationType { get; set; }

        public RestoreSubTask()
        {
        }

        /// <summary>
        /// Only the type and the operation type are set; SubTaskName stays null, so the subTask
        /// element has no subTaskName attribute unless a caller assigns it.
        /// </summary>
        public RestoreSubTask(string subTaskType, string operationType)
        {
            this.SubTaskType = subTaskType;
            this.OperationType = operationType;
        }
    }

    [XmlRoot(ElementName = "options")]
    public class RestoredOptions
    {
        [XmlElement(ElementName = "restoreOptions")]
        public RestoreOption RestoreOption { get; set; }

        [XmlElement(ElementName = "adminOpts")]
        public RestoreAdminOpts RestoreAdminOpts { get; set; }

        public RestoredOptions()
        {
        }

        public RestoredOptions(RestoreOption restoreOption, RestoreAdminOpts restoreAdminOpts)
        {
            this.RestoreOption = restoreOption;
            this.RestoreAdminOpts = restoreAdminOpts;
        }
    }

    [XmlRoot(ElementName = "restoreOptions")]
    public class RestoreOption
    {
        /// <summary>
        /// Each option block is optional in the output; a null child is skipped, so a restore can
        /// carry, for example, only virtualServerRstOption and browseOption.
        /// </summary>
        [XmlElement(ElementName = "virtualServerRstOption")]
        public RestoreVirtualServerRstOption RestoreVirtualServerRstOption { get; set; }

        [XmlElement(ElementName = "volumeRstOption")]
        public RestoreVolumeRstOption RestoreVolumeRstOption { get; set; }

        [XmlElement(ElementName = "browseOption")]
        public RestoreBrowseOption RestoreBrowseOption { get; set; }

        [XmlElement(ElementName = "commonOptions")]
        public RestoreCommonOptions RestoreCommonOptions { get; set; }

        [XmlElement(ElementName = "destination")]
        public RestoreDestination RestoreDestination { get; set; }

        [XmlElement(ElementName = "fileOption")]
        public RestoreFileOption RestoreFileOption { get; set; }

        /// <summary>
        /// The wire name restoreACLsType keeps its own capitalization even though the property is
        /// spelled RestoreAclsType.
        /// </summary>
        [XmlAttribute(AttributeName = "restoreACLsType")]
        public string RestoreAclsType { get; set; }

        public RestoreOption()
        {
        }

        /// <summary>
        /// Takes seven positional arguments, six child objects and then the ACL type string;
        /// passing null for a block is how a caller leaves it out of the request.
        /// </summary>
        public RestoreOption(RestoreVirtualServerRstOption restoreVirtualServerRstOption, RestoreVolumeRstOption restoreVolumeRstOption,
            RestoreBrowseOption restoreBrowseOption, RestoreCommonOptions restoreCommonOptions,
            RestoreDestination restoreDestination, RestoreFileOption restoreFileOption, string restoreAclsType)
        {
            this.RestoreVirtualServerRstOption = restoreVirtualServerRstOption;
            this.RestoreVolumeRstOption = restoreVolumeRstOption;
            this.RestoreBrowseOption = restoreBrowseOption;
            this.RestoreCommonOptions = restoreCommonOptions;
            this.RestoreDestination = restoreDestination;
            this.RestoreFileOption = restoreFileOption;
            RestoreAclsType = restoreAclsType;
        }
    }

    [XmlRoot(ElementName = "virtualServerRstOption")]
    public class RestoreVirtualServerRstOption
    {
        [XmlElement(ElementName = "vCenterInstance")]
        public RestoreVCenterInstance RestoreVCenterInstance { get; set; }

        [XmlElement(ElementName = "diskLevelVMRestoreOption")]
        public RestoreDiskLevelVMRestoreOption RestoreDiskLevelVMRestoreOption { get; set; }

        [XmlAttribute(AttributeName = "isDiskBrowse")]
        public string IsDiskBrowse { get; set; }

        [XmlAttribute(AttributeName = "viewType")]
        public string ViewType { get; set; }

        public RestoreVirtualServerRstOption()
        {
        }

        /// <summary>
        /// isDiskBrowse and viewType are fixed to "1" and "0" here whatever the arguments are; only
        /// the parameterless constructor leaves them unset.
        /// </summary>
        public RestoreVirtualServerRstOption(RestoreVCenterInstance restoreVcenterInstance, RestoreDiskLevelVMRestoreOption restoreDiskLevelVMRestoreOption)
        {
            this.RestoreVCenterInstance = restoreVcenterInstance;
            this.RestoreDiskLevelVMRestoreOption = restoreDiskLevelVMRestoreOption;
            this.IsDiskBrowse = "1";
            this.ViewType = "0";
        }
    }

    [XmlRoot(ElementName = "vCenterInstance")]
    public class RestoreVCenterInstance
    {
        [XmlAttribute(AttributeName = "clientId")]
        public string ClientId { get; set; }

        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }

        [XmlAttribute(AttributeName = "instanceId")]
        public string InstanceId { get; set; }

        [XmlAttribute(AttributeName = "applicationId")]
        public string ApplicationId { get; set; }

        public RestoreVCenterInstance()
        {
        }

        /// <summary>
        /// Client id, client name and instance id come from subClientEntity, but applicationId
        /// comes from the separate argument, so it can differ from the application id that
        /// RestoreAssociations copies from the same entity. ClientName is assigned directly, so a
        /// null name omits the attribute, while the ids go through ToString.
        /// </summary>
        public RestoreVCenterInstance(CommvaultEntity subClientEntity, string applicationId)
        {
            this.ClientId = subClientEntity.ClientId.ToString();
            this.ClientName = subClientEntity.ClientName;
            this.InstanceId = subClientEntity.InstanceId.ToString();
            this.ApplicationId = applicationId;
        }
    }

    [XmlRoot(ElementName = "diskLevelVMRestoreOption")]
    public class RestoreDiskLevelVMRestoreOption
    {
        [XmlElement(ElementName = "userPassword")]
        public RestoreUserPassword RestoreUserPassword { get; set; }

        [XmlElement(ElementName = "advancedRestoreOptions")]
        public RestoreAdvancedRestoreOptions RestoreAdvancedRestoreOptions { get; set; }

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

        public RestoreDiskLevelVMRestoreOption()
        {
        }

        /// <summary>
        /// Chains to the empty parameterless constructor, then sets eight of the nine members.
        /// DiskOption is not a parameter, so it stays null and diskOption is omitted unless
        /// assigned afterwards.
        /// </summary>
        public RestoreDiskLevelVMRestoreOption(RestoreUserPassword restoreUserPassword,
            RestoreAdvancedRestoreOptions advancedRestoreOps, string passUnconditionalOverride, string useVcloudCredentials,
            string powerOnVmAfterRestore, string esxServerName, string transportMode, string restoreToDefaultHost) : this()
        {
            this.RestoreUserPassword = restoreUserPassword;
            this.RestoreAdvancedRestoreOptions = advancedRestoreOps;
            this.PassUnconditionalOverride = passUnconditionalOverride;
            this.UseVcloudCredentials = useVcloudCredentials;
            this.PowerOnVmAfterRestore = powerOnVmAfterRestore;
            this.EsxServerName = esxServerName;
            this.TransportMode = transportMode;
            this.RestoreToDefaultHost = restoreToDefaultHost;
        }
    }

    [XmlRoot(ElementName = "userPassword")]
    public class RestoreUserPassword
    {
        /// <summary>
        /// Only the user name is modelled, so the userPassword element carries this single
        /// attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "userName")]
        public string UserName { get; set; }

        public RestoreUserPassword()
        {
        }

        public RestoreUserPassword(string userName)
        {
            this.UserName = userName;
        }
    }

    [XmlRoot(ElementName = "advancedRestoreOptions")]
    public class RestoreAdvancedRestoreOptions
    {
        [XmlElement(ElementName = "nics")]
        public RestoreNics RestoreNics { get; set; }

        /// <summary>
        /// All seven attributes are strings. Datastore and DestinationPath use PascalCase wire
        /// names while the rest are camelCase, and the serializer writes each name exactly as
        /// declared.
        /// </summary>
        [XmlAttribute(AttributeName = "addToFailoverCluster")]
        public string AddToFailoverCluster { get; set; }

        [XmlAttribute(AttributeName = "esxHost")]
        public string EsxHost { get; set; }

        [XmlAttribute(AttributeName = "newName")]
        public string NewName { get; set; }

        [XmlAttribute(AttributeName = "Datastore")]
        public string Datastore { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "guid")]
        public string Guid { get; set; }

        [XmlAttribute(AttributeName = "DestinationPath")]
        public string DestinationPath { get; set; }

        public RestoreAdvancedRestoreOptions()
        {
        }

        /// <summary>
        /// Seven string parameters follow the attribute declaration order; because they share one
        /// type, a shifted argument compiles and shows up only as a wrong attribute value.
        /// </summary>
        public RestoreAdvancedRestoreOptions(string addToFailoverCluster, string esxHost, string newName, string datastore, string name, string guid, string destinationPath)
        {
            this.AddToFailoverCluster = addToFailoverCluster;
            this.EsxHost = esxHost;
            this.NewName = newName;
            this.Datastore = datastore;
            this.Name = name;
            this.Guid = guid;
            this.DestinationPath = destinationPath;
        }
    }

    /// <summary>
    /// One nics element holds one source-to-destination network pair; the owning property is a
    /// single object, so only one mapping can be expressed.
    /// </summary>
    [XmlRoot(ElementName = "nics")]
    public class RestoreNics
    {
        [XmlAttribute(AttributeName = "sourceNetwork")]
        public string SourceNetwork { get; set; }

        [XmlAttribute(AttributeName = "destinationNetwork")]
        public string DestinationNetwork { get; set; }

        public RestoreNics()
        {
        }

        public RestoreNics(string sourceNetwork, string destinationNetwork)
        {
            this.SourceNetwork = sourceNetwork;
            this.DestinationNetwork = destinationNetwork;
        }
    }

    [XmlRoot(ElementName = "volumeRstOption")]
    public class RestoreVolumeRstOption
    {
        /// <summary>
        /// volumeLeveRestore is the wire spelling and must stay as written; the constructor
        /// parameter volumeLevelRestore feeds it.
        /// </summary>
        [XmlAttribute(AttributeName = "volumeLeveRestore")]
        public string VolumeLeveRestore { get; set; }

        [XmlAttribute(AttributeName = "volumeLevelRestoreType")]
        public string VolumeLevelRestoreType { get; set; }

        public RestoreVolumeRstOption()
        {
        }

        public RestoreVolumeRstOption(string volumeLevelRestore, string volumeLevelRestoreType)
        {
            this.VolumeLeveRestore = volumeLevelRestore;
            this.VolumeLevelRestoreType = volumeLevelRestoreType;
        }
    }

    [XmlRoot(ElementName = "browseOption")]
    public class RestoreBrowseOption
    {
        [XmlElement(ElementName = "mediaOption")]
        public RestoreMediaOption RestoreMediaOption { get; set; }

        /// <summary>
        /// Backupset is a string child element, not an object, and the constructor never sets it,
        /// so the backupset element appears only when assigned directly.
        /// </summary>
        [XmlElement(ElementName = "backupset")]
        public string Backupset { get; set; }

        [XmlElement(ElementName = "timeRange")]
        public RestoreTimeRange RestoreTimeRange { get; set; }

        [XmlAttribute(AttributeName = "listMedia")]
        public string ListMedia { get; set; }

        [XmlAttribute(AttributeName = "useExactIndex")]
        public string UseExactIndex { get; set; }

        [XmlAttribute(AttributeName = "noImage")]
        public string NoImage { get; set; }

        /// <summary>
        /// fromTime and toTime are attributes carried alongside the separate timeRange child
        /// element; neither is compared with the other or validated here.
        /// </summary>
        [XmlAttribute(AttributeName = "fromTime")]
        public string FromTime { get; set; }

        [XmlAttribute(AttributeName = "commCellId")]
        public string CommCellId { get; set; }

        [XmlAttribute(AttributeName = "toTime")]
        public string ToTime { get; set; }

        public RestoreBrowseOption()
        {
        }

        /// <summary>
        /// Argument order is the media option and time range objects, then listMedia,
        /// useExactIndex, noImage, fromTime, commCellId, toTime. commCellId sits between the two
        /// times, so a call that passes the times next to each other misplaces them.
        /// </summary>
        public RestoreBrowseOption(RestoreMediaOption restoreMediaOption, RestoreTimeRange restoreTimeRange,
            string listMedia, string useExactIndex, string noImage, string fromTime, string commCellId, string toTime)
        {
            this.RestoreMediaOption = restoreMediaOption;
            this.RestoreTimeRange = restoreTimeRange;
            this.ListMedia = listMedia;
            this.UseExactIndex = useExactIndex;
            this.NoImage = noImage;
            this.FromTime = fromTime;
            this.CommCellId = commCellId;
            this.ToTime = toTime;
        }
    }
}
