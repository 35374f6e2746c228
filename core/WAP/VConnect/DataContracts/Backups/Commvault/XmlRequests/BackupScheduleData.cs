/*
 * Defines the XML pieces of a backup schedule and its task. Pattern carries timing attributes and
 * nests Calendar, DaysToRun and TimeZones elements. Tasks carries task attributes and nests
 * TaskFlags and an optional taskName. SubTask, AppTypes and AppGroup are separate building blocks
 * that a caller combines with these. Each class pairs a parameterless constructor for
 * XmlSerializer with a convenience constructor that fills some properties; any property left null
 * is omitted from the XML, and all values are strings passed through unchanged.
 */
using System;
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests
{
    /// <summary>
    /// Pattern has no convenience constructor, so callers set each timing attribute by hand.
    /// Attribute names keep their snake_case wire spelling, such as freq_type, and must match
    /// exactly because XML names are case- and character-sensitive.
    /// </summary>
    [XmlRoot(ElementName = "pattern")]
    public class Pattern
    {
        [XmlElement(ElementName = "calendar")]
        public Calendar Calendar { get; set; }

        [XmlElement(ElementName = "daysToRun")]
        public DaysToRun DaysToRun { get; set; }

        /// <summary>
        /// The property is named TimeZone but its type is TimeZones; when the type is nested, this
        /// element name, timeZone, decides the tag rather than the class's XmlRoot.
        /// </summary>
        [XmlElement(ElementName = "timeZone")]
        public TimeZones TimeZone { get; set; }

        [XmlAttribute(AttributeName = "active_end_occurence")]
        public string ActiveEndOccurence { get; set; }

        [XmlAttribute(AttributeName = "active_end_time")]
        public string ActiveEndTime { get; set; }

        [XmlAttribute(AttributeName = "active_start_date")]
        public string ActiveStartDate { get; set; }

        [XmlAttribute(AttributeName = "active_start_time")]
        public string ActiveStartTime { get; set; }

        [XmlAttribute(AttributeName = "description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "freq_interval")]
        public string FreqInterval { get; set; }

        [XmlAttribute(AttributeName = "freq_recurrence_factor")]
        public string FreqRecurrenceFactor { get; set; }

        [XmlAttribute(AttributeName = "freq_relative_interval")]
        public string FreqRelativeInterval { get; set; }

        [XmlAttribute(AttributeName = "freq_subday_interval")]
        public string FreqSubdayInterval { get; set; }

        [XmlAttribute(AttributeName = "freq_type")]
        public string FreqType { get; set; }

        [XmlAttribute(AttributeName = "skipDayNumber")]
        public string SkipDayNumber { get; set; }

        [XmlAttribute(AttributeName = "skipOccurence")]
        public string SkipOccurence { get; set; }
    }
    [XmlRoot(ElementName = "calendar")]
    public class Calendar
    {
        [XmlAttribute(AttributeName = "calendarId")]
        public string CalendarId { get; set; }

        [XmlAttribute(AttributeName = "calendarName")]
        public string CalendarName { get; set; }

        public Calendar()
        {
        }

        /// <summary>
        /// Both the id and the name are stored as strings, so the caller must format a numeric
        /// calendar id before passing it.
        /// </summary>
        public Calendar(string calendarId, string calendarName)
        {
            this.CalendarId = calendarId;
            this.CalendarName = calendarName;
        }
    }
    [XmlRoot(ElementName = "daysToRun")]
    public class DaysToRun
    {
        /// <summary>
        /// Weekday flags exist for Monday to Saturday, and no constructor sets them; each one is
        /// written only when it is assigned directly.
        /// </summary>
        [XmlAttribute(AttributeName = "Monday")]
        public string Monday { get; set; }

        [XmlAttribute(AttributeName = "Tuesday")]
        public string Tuesday { get; set; }

        [XmlAttribute(AttributeName = "Wednesday")]
        public string Wednesday { get; set; }

        [XmlAttribute(AttributeName = "Thursday")]
        public string Thursday { get; set; }

        [XmlAttribute(AttributeName = "Friday")]
        public string Friday { get; set; }

        [XmlAttribute(AttributeName = "Saturday")]
        public string Saturday { get; set; }

        [XmlAttribute(AttributeName = "day")]
        public string Day { get; set; }

        [XmlAttribute(AttributeName = "week")]
        public string Week { get; set; }

        public DaysToRun()
        {
        }

        /// <summary>
        /// Sets only day and week, so a daysToRun element built this way carries just those two
        /// attributes.
        /// </summary>
        public DaysToRun(string day, string week)
        {
            this.Day = day;
            this.Week = week;
        }
    }
    [XmlRoot(ElementName = "timeZone")]
    public class TimeZones
    {
        /// <summary>
        /// These attribute names are PascalCase, unlike the camelCase used elsewhere, and are
        /// emitted exactly as written.
        /// </summary>
        [XmlAttribute(AttributeName = "TimeZoneId")]
        public string TimeZoneId { get; set; }

        [XmlAttribute(AttributeName = "TimeZoneName")]
        public string TimeZoneName { get; set; }

        public TimeZones()
        {
        }

        public TimeZones(string timeZoneId, string timeZoneName)
        {
            this.TimeZoneId = timeZoneId;
            this.TimeZoneName = timeZoneName;
        }
    }


    [XmlRoot(ElementName = "subTask")]
    public class SubTask
    {
        [XmlAttribute(AttributeName = "operationType")]
        public string OperationType { get; set; }

        [XmlAttribute(AttributeName = "subTaskType")]
        public string SubTaskType { get; set; }

        [XmlAttribute(AttributeName = "subTaskName")]
        public string SubTaskName { get; set; }

        public SubTask()
        {
        }

        /// <summary>
        /// Parameter order is operation type, sub-task type, then name; all three are plain
        /// strings, so call sites must keep that order.
        /// </summary>
        public SubTask(string operationType, string subTaskType, string subTaskName)
        {
            this.OperationType = operationType;
            this.SubTaskType = subTaskType;
            this.SubTaskName = subTaskName;
        }
    }

    [XmlRoot(ElementName = "task")]
    public class Tasks
    {
        /// <summary>
        /// TaskName is a child element, not an attribute. It is null when the constructor's last
        /// argument is omitted, and in that case the element is left out.
        /// </summary>
        [XmlElement(ElementName = "taskName")]
        public string TaskName { get; set; }

        [XmlElement(ElementName = "taskFlags")]
        public TaskFlags TaskFlags { get; set; }

        [XmlAttribute(AttributeName = "initiatedFrom")]
        public string InitiatedFrom { get; set; }

        [XmlAttribute(AttributeName = "policyType")]
        public string PolicyType { get; set; }

        [XmlAttribute(AttributeName = "sequenceNumber")]
        public string SequenceNumber { get; set; }

        /// <summary>
        /// The constructor never sets TaskId, so a task built through it has no taskId attribute
        /// unless one is assigned later.
        /// </summary>
        [XmlAttribute(AttributeName = "taskId")]
        public string TaskId { get; set; }

        [XmlAttribute(AttributeName = "taskType")]
        public string TaskType { get; set; }

        public Tasks()
        {
        }

        /// <summary>
        /// taskFlags is stored by reference, and a null argument drops the taskFlags element from
        /// the output; taskName defaults to null, which omits that element.
        /// </summary>
        public Tasks(TaskFlags taskFlags, string initiatedFrom, string policyType, string sequenceNumber, string taskType, string taskName = null)
        {
            this.TaskFlags = taskFlags;
            this.InitiatedFrom = initiatedFrom;
            this.PolicyType = policyType;
            this.SequenceNumber = sequenceNumber;
            this.TaskType = taskType;
            this.TaskName = taskName;
        }
    }

    [XmlRoot(ElementName = "taskFlags")]
    public class TaskFlags
    {
        [XmlAttribute(AttributeName = "disabled")]
        public string Disabled { get; set; }

        public TaskFlags()
        {
        }

        public TaskFlags(string disabled)
        {
            this.Disabled = disabled;
        }
    }


    /// <summary>
    /// Maps to an appTypes element holding a single appTypeName child; AppGroup below wraps one
    /// instance of it.
    /// </summary>
    [XmlRoot(ElementName = "appTypes")]
    public class AppTypes
    {
        [XmlElement(ElementName = "appTypeName")]
        public string AppTypeName { get; set; }

        public AppTypes()
        {
        }

        public AppTypes(string appTypeName)
        {
            this.AppTypeName = appTypeName;
        }
    }

    [XmlRoot(ElementName = "appGroup")]
    public class AppGroup
    {
        /// <summary>
        /// Only one appTypes child can be produced, because the property is a single object rather
        /// than a collection.
        /// </summary>
        [XmlElement(ElementName = "appTypes")]
        public AppTypes AppTypes { get; set; }

        public AppGroup()
        {
        }

        public AppGroup(AppTypes appType)
        {
            this.AppTypes = appType;
        }
    }
}
