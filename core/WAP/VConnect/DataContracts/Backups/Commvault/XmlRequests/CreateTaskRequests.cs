using System.Collections.Generic;
using System.Xml.Serialization;

// Written from their callers (CommvaultClient, CreateCommvaultBackupJob): the XML bodies posted to
// Commvault's /CreateTask (a backup schedule), /DoBrowse and the schedule-delete command.
namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests
{
    /// <summary>
    /// Root element of a schedule request; like the restore request it carries one taskInfo.
    /// </summary>
    [XmlRoot(ElementName = "TMMsg_CreateTaskReq")]
    public class CommvaultCreateTaskXmlReq
    {
        [XmlElement(ElementName = "taskInfo")]
        public TaskInfo TaskInfo { get; set; }

        public CommvaultCreateTaskXmlReq() { }

        public CommvaultCreateTaskXmlReq(TaskInfo taskInfo)
        {
            this.TaskInfo = taskInfo;
        }
    }

    /// <summary>
    /// The task header, the subclients it covers, its sub-task and, for several subclients, its app group.
    /// </summary>
    public class TaskInfo
    {
        [XmlElement(ElementName = "task")]
        public Tasks Task { get; set; }

        [XmlElement(ElementName = "appGroup")]
        public AppGroup AppGroup { get; set; }

        [XmlElement(ElementName = "associations")]
        public List<Associations> AssociationList { get; set; }

        [XmlElement(ElementName = "subTasks")]
        public SubTasks SubTasks { get; set; }

        public TaskInfo() { }

        public TaskInfo(SubTasks options, Tasks task, AppGroup appGroup)
        {
            this.SubTasks = options;
            this.Task = task;
            this.AppGroup = appGroup;
        }
    }

    public class SubTasks
    {
        [XmlElement(ElementName = "subTask")]
        public SubTask SubTask { get; set; }

        [XmlElement(ElementName = "pattern")]
        public Pattern Pattern { get; set; }

        [XmlElement(ElementName = "options")]
        public Options Options { get; set; }

        public SubTasks() { }

        public SubTasks(Options options, Pattern pattern, SubTask subTask)
        {
            this.Options = options;
            this.Pattern = pattern;
            this.SubTask = subTask;
        }
    }

    public class Options
    {
        [XmlElement(ElementName = "backupOpts")]
        public BackupOpts Backup { get; set; }

        public Options() { }

        public Options(BackupOpts backup)
        {
            this.Backup = backup;
        }
    }

    /// <summary>
    /// One subclient a schedule covers, with the names and ids of its client, instance and backup set.
    /// </summary>
    public class Associations
    {
        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        [XmlAttribute(AttributeName = "applicationId")]
        public string ApplicationId { get; set; }

        [XmlAttribute(AttributeName = "backupsetName")]
        public string BackupsetName { get; set; }

        [XmlAttribute(AttributeName = "backupsetId")]
        public string BackupsetId { get; set; }

        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }

        [XmlAttribute(AttributeName = "clientId")]
        public string ClientId { get; set; }

        [XmlAttribute(AttributeName = "instanceName")]
        public string InstanceName { get; set; }

        [XmlAttribute(AttributeName = "instanceId")]
        public string InstanceId { get; set; }

        [XmlAttribute(AttributeName = "subclientName")]
        public string SubclientName { get; set; }

        [XmlAttribute(AttributeName = "subclientId")]
        public string SubclientId { get; set; }

        public Associations() { }

        public Associations(string type, string applicationId, string backupsetName, string backupsetId, string clientName, string clientId, string instanceName, string instanceId, string subclientName, string subclientId)
        {
            this.Type = type;
            this.ApplicationId = applicationId;
            this.BackupsetName = backupsetName;
            this.BackupsetId = backupsetId;
            this.ClientName = clientName;
            this.ClientId = clientId;
            this.InstanceName = instanceName;
            this.InstanceId = instanceId;
            this.SubclientName = subclientName;
            this.SubclientId = subclientId;
        }
    }

    /// <summary>
    /// Body of POST /DoBrowse (no caller fills it yet).
    /// </summary>
    public class CommvaultBrowseJob
    {
    }

    /// <summary>
    /// Body sent with the schedule-delete commands; the schedule itself is named in the command URL.
    /// </summary>
    public class CommvaultDeleteScheduleXmlReq
    {
    }
}
