/*
 * XmlSerializer classes for parts of a Commvault restore request: media option with copy
 * precedence, time range, common options, destination with its client, file option with a source
 * item, and admin options with an update option. Nested parts are linked through XmlElement
 * properties, and every scalar value is a string written as an XML attribute. Each class has a
 * public parameterless constructor, which XmlSerializer needs, plus a constructor that sets its
 * fields.
 */
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests
{

#region Restore Request

    /// <summary>
    /// XmlRoot names the element only when this class is the root being serialized. When it is
    /// nested inside another class, the XmlElement name on the parent property is used instead.
    /// </summary>
    [XmlRoot(ElementName="mediaOption")]
    public class RestoreMediaOption
    {
        /// <summary>
        /// A null value here leaves the copyPrecedence child out of the output, because
        /// XmlSerializer writes no element for a null reference.
        /// </summary>
        [XmlElement(ElementName="copyPrecedence")]
        public RestoreCopyPrecedence RestoreCopyPrecedence { get; set; }

        /// <summary>
        /// XmlSerializer creates instances through this parameterless constructor.
        /// </summary>
        public RestoreMediaOption()
        {
        }

        public RestoreMediaOption(RestoreCopyPrecedence restoreCopyPrecedence)
        {
            RestoreCopyPrecedence = restoreCopyPrecedence;
        }
    }

    [XmlRoot(ElementName="copyPrecedence")]
    public class RestoreCopyPrecedence
    {
        /// <summary>
        /// The precedence is written as an attribute with the same name as its element, e.g.
        /// &lt;copyPrecedence copyPrecedence="1" /&gt;.
        /// </summary>
        [XmlAttribute(AttributeName="copyPrecedence")]
        public string CopyPrecedence { get; set; }

        public RestoreCopyPrecedence()
        {

        }

        public RestoreCopyPrecedence(string copyPrecedence)
        {
            CopyPrecedence = copyPrecedence;
        }
    }

    [XmlRoot(ElementName="timeRange")]
    public class RestoreTimeRange
    {
        /// <summary>
        /// The attribute is written with the literal name _type_. FromTime and ToTime are plain
        /// strings, so the caller decides their format.
        /// </summary>
        [XmlAttribute(AttributeName="_type_")]
        public string Type { get; set; }
        [XmlAttribute(AttributeName="fromTime")]
        public string FromTime { get; set; }
        [XmlAttribute(AttributeName="toTime")]
        public string ToTime { get; set; }

        public RestoreTimeRange()
        {

        }

        public RestoreTimeRange(string type, string fromTime, string toTime)
        {
            Type = type;
            FromTime = fromTime;
            ToTime = toTime;
        }                                
    }

    [XmlRoot(ElementName="commonOptions")]
    public class RestoreCommonOptions 
    {
        /// <summary>
        /// All nine options are string attributes, and a null property is left out of the element
        /// rather than written as empty.
        /// </summary>
        [XmlAttribute(AttributeName="clusterDBBackedup")]
        public string ClusterDBBackedup { get; set; }
        [XmlAttribute(AttributeName="isFromBrowseBackup")]
        public string IsFromBrowseBackup { get; set; }
        [XmlAttribute(AttributeName="preserveLevel")]
        public string PreserveLevel { get; set; }
        [XmlAttribute(AttributeName="stripLevelType")]
        public string StripLevelType { get; set; }
        [XmlAttribute(AttributeName="restoreACLs")]
        public string RestoreAcls { get; set; }
        [XmlAttribute(AttributeName="stripLevel")]
        public string StripLevel { get; set; }
        [XmlAttribute(AttributeName="overwriteFiles")]
        public string OverwriteFiles { get; set; }
        [XmlAttribute(AttributeName="unconditionalOverwrite")]
        public string UnconditionalOverwrite { get; set; }
        [XmlAttribute(AttributeName="detectRegularExpression")]
        public string DetectRegularExpression { get; set; }
        public RestoreCommonOptions()
        {

        }

        /// <summary>
        /// All parameters are strings, so arguments passed in the wrong order still compile. Keep
        /// calls in this order, with stripLevel sixth and detectRegularExpression last.
        /// </summary>
        public RestoreCommonOptions(string clusterDBBackedup, string isFromBrowseBackup, string preserveLevel,
                                    string stripLevelType, string restoreAcls, string stripLevel,
                                    string overwriteFiles, string unconditionalOverwrite,
                                    string detectRegularExpression)
        {
            ClusterDBBackedup = clusterDBBackedup;
            IsFromBrowseBackup = isFromBrowseBackup;
            PreserveLevel = preserveLevel;
            StripLevelType = stripLevelType;
            RestoreAcls = restoreAcls;
            StripLevelType = stripLevelType;
            OverwriteFiles = overwriteFiles;
            UnconditionalOverwrite = unconditionalOverwrite;
            DetectRegularExpression = detectRegularExpression;
            StripLevel = stripLevel;
        }        
    }

    [XmlRoot(ElementName="destination")]
    public class RestoreDestination 
    {
        /// <summary>
        /// destClient is a child element, while isLegalHold and inPlace are attributes on
        /// destination itself.
        /// </summary>
        [XmlElement(ElementName="destClient")]
        public RestoreDestClient RestoreDestClient { get; set; }
        [XmlAttribute(AttributeName="isLegalHold")]
        public string IsLegalHold { get; set; }
        [XmlAttribute(AttributeName="inPlace")]
        public string InPlace { get; set; }

        public RestoreDestination()
        {
        }

        public RestoreDestination(RestoreDestClient restoreDestClient, string isLegalHold, string inPlace)
        {
            RestoreDestClient = restoreDestClient;
            IsLegalHold = isLegalHold;
            InPlace = inPlace;
        }
    }

    [XmlRoot(ElementName="destClient")]
    public class RestoreDestClient
    {
        [XmlAttribute(AttributeName = "clientId")]
        public string ClientId { get; set; }
        [XmlAttribute(AttributeName = "clientName")]
        public string ClientName { get; set; }

        public RestoreDestClient()
        {

        }

        /// <summary>
        /// The client id is kept as a string: new RestoreDestClient("2", "vm01") writes
        /// &lt;destClient clientId="2" clientName="vm01" /&gt;.
        /// </summary>
        public RestoreDestClient(string clientId, string clientName)
        {
            ClientId = clientId;
            ClientName = clientName;
        }
    }

    [XmlRoot(ElementName = "fileOption")]
    public class RestoreFileOption
    {
        /// <summary>
        /// fileOption holds a single sourceItem and has no list, so a request built from it names
        /// one source.
        /// </summary>
        [XmlElement(ElementName = "sourceItem")]
        public RestoreSourceItem RestoreSourceItem { get; set; }

        public RestoreFileOption()
        {
        }

        public RestoreFileOption(RestoreSourceItem restoreSourceItem)
        {
            RestoreSourceItem = restoreSourceItem;
        }
    }

    [XmlRoot(ElementName="sourceItem")]
    public class RestoreSourceItem
    {
        /// <summary>
        /// The source item's value is written as the val attribute.
        /// </summary>
        [XmlAttribute(AttributeName="val")]
        public string Val { get; set; }

        public RestoreSourceItem()
        {
        }

        public RestoreSourceItem(string val)
        {
            Val = val;
        }
    }

    [XmlRoot(ElementName="adminOpts")]
    public class RestoreAdminOpts 
    {
        /// <summary>
        /// adminOpts wraps one updateOption element, whose only setting is the invokeLevel
        /// attribute.
        /// </summary>
        [XmlElement(ElementName="updateOption")]
        public RestoreUpdateOption RestoreUpdateOption { get; set; }

        public RestoreAdminOpts()
        {
        }

        public RestoreAdminOpts(RestoreUpdateOption restoreUpdateOption)
        {
            RestoreUpdateOption = restoreUpdateOption;
        }
    }

    [XmlRoot(ElementName = "updateOption")]
    public class RestoreUpdateOption
    {
        [XmlAttribute(AttributeName="invokeLevel")]
        public string InvokeLevel { get; set; }

        public RestoreUpdateOption()
        {
        }
        
        public RestoreUpdateOption(string invokeLevel)
        {
            InvokeLevel = invokeLevel;
        }
    }

#endregion Restore Request
}
