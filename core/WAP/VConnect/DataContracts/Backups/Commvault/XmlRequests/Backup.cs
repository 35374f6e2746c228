/*
 * Models the backup options part of a job request as classes that XmlSerializer maps to XML.
 * BackupOpts is the container: it holds DataOpt, VsaBackupOptions and MediaOpt children plus its
 * own flag attributes. Every value is a string written verbatim, so nothing here checks that a
 * flag is numeric or that a level name is known. A caller builds MediaOpt first and passes it to
 * the BackupOpts constructor; any property left null is omitted from the serialized XML.
 */
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests
{
    /// <summary>
    /// XmlRoot names the element only when BackupOpts is serialized on its own; when it is nested
    /// in another type, the XmlElement name on the owning property decides the tag.
    /// </summary>
    [XmlRoot(ElementName = "backupOpts")]
    public class BackupOpts
    {
        /// <summary>
        /// Null child elements are omitted; the three-argument constructor never sets DataOpt or
        /// VsaBackupOptions, so they appear only if assigned afterwards.
        /// </summary>
        [XmlElement(ElementName = "dataOpt")]
        public DataOpt DataOpt { get; set; }

        [XmlElement(ElementName = "vsaBackupOptions")]
        public VsaBackupOptions VsaBackupOptions { get; set; }

        [XmlElement(ElementName = "mediaOpt")]
        public MediaOpt MediaOpt { get; set; }

        /// <summary>
        /// Free-form string: whatever the caller passes, such as a level name, is copied into the
        /// attribute unchecked, since no enum restricts it.
        /// </summary>
        [XmlAttribute(AttributeName = "backupLevel")]
        public string BackupLevel { get; set; }

        [XmlAttribute(AttributeName = "collectMetaInfo")]
        public string CollectMetaInfo { get; set; }

        [XmlAttribute(AttributeName = "doNotTruncateLog")]
        public string DoNotTruncateLog { get; set; }

        [XmlAttribute(AttributeName = "incLevel")]
        public string IncLevel { get; set; }

        [XmlAttribute(AttributeName = "isSpHasInLineCopy")]
        public string IsSpHasInLineCopy { get; set; }

        [XmlAttribute(AttributeName = "runIncrementalBackup")]
        public string RunIncrementalBackup { get; set; }

        [XmlAttribute(AttributeName = "runSILOBackup")]
        public string RunSILOBackup { get; set; }

        [XmlAttribute(AttributeName = "sybaseSkipFullafterLogBkp")]
        public string SybaseSkipFullafterLogBkp { get; set; }

        [XmlAttribute(AttributeName = "truncateLogsOnSource")]
        public string TruncateLogsOnSource { get; set; }

        // Source : https://documentation.commvault.com/commvault/v11_sp9/article?p=39498.htm#CommandLine_VSBackup
        /// <summary>
        /// Supporting xml - <backupOpts backupLevel="Full" collectMetaInfo="0"><mediaOpt allowOtherSchedulesToUseMediaSet="0" markMediaFullOnSuccess="1" numberofDays="0" retentionJobType="0" /></backupOpts>
        /// </summary>
        public BackupOpts()
        {
        }


        /// <summary>
        /// Supporting xml - <backupOpts backupLevel="Full" collectMetaInfo="0"><mediaOpt allowOtherSchedulesToUseMediaSet="0" markMediaFullOnSuccess="1" numberofDays="0" retentionJobType="0" /></backupOpts>
        /// </summary>
        public BackupOpts(string backupLevel, string collectMetaInfo, MediaOpt mediaOpts)
        {
            // Only the level, the metadata flag and the media options are set; the seven other
            // attributes stay null and drop out of the output, which gives a minimal backupOpts
            // element.
            this.BackupLevel = backupLevel;
            this.CollectMetaInfo = collectMetaInfo;
            this.MediaOpt = mediaOpts;
        }
    }

    [XmlRoot(ElementName = "dataOpt")]
    public class DataOpt
    {
        [XmlAttribute(AttributeName = "createNewIndex")]
        public string CreateNewIndex { get; set; }

        [XmlAttribute(AttributeName = "enableIndexCheckPointing")]
        public string EnableIndexCheckPointing { get; set; }

        [XmlAttribute(AttributeName = "enforceTransactionLogUsage")]
        public string EnforceTransactionLogUsage { get; set; }

        [XmlAttribute(AttributeName = "followMountPoints")]
        public string FollowMountPoints { get; set; }

        [XmlAttribute(AttributeName = "skipCatalogPhaseForSnapBackup")]
        public string SkipCatalogPhaseForSnapBackup { get; set; }

        [XmlAttribute(AttributeName = "skipConsistencyCheck")]
        public string SkipConsistencyCheck { get; set; }

        [XmlAttribute(AttributeName = "spaceReclamation")]
        public string SpaceReclamation { get; set; }

        [XmlAttribute(AttributeName = "verifySynthFull")]
        public string VerifySynthFull { get; set; }
    }

    [XmlRoot(ElementName = "vsaBackupOptions")]
    public class VsaBackupOptions
    {
        /// <summary>
        /// Declared as XmlElement rather than XmlAttribute, so the value is written as child
        /// element text, &lt;backupFailedVMsOnly&gt;value&lt;/backupFailedVMsOnly&gt;, unlike the
        /// attribute flags elsewhere in this file.
        /// </summary>
        [XmlElement(ElementName = "backupFailedVMsOnly")]
        public string BackupFailedVMsOnly { get; set; }
    }

    [XmlRoot(ElementName = "mediaOpt")]
    public class MediaOpt
    {
        [XmlAttribute(AttributeName = "allowOtherSchedulesToUseMediaSet")]
        public string AllowOtherSchedulesToUseMediaSet { get; set; }

        [XmlAttribute(AttributeName = "markMediaFullOnSuccess")]
        public string MarkMediaFullOnSuccess { get; set; }

        [XmlAttribute(AttributeName = "numberofDays")]
        public string NumberofDays { get; set; }

        [XmlAttribute(AttributeName = "reserveResourcesBeforeScan")]
        public string ReserveResourcesBeforeScan { get; set; }

        [XmlAttribute(AttributeName = "retentionJobType")]
        public string RetentionJobType { get; set; }

        [XmlAttribute(AttributeName = "startNewMedia")]
        public string StartNewMedia { get; set; }

        /// <summary>
        /// XmlSerializer requires a public parameterless constructor; it creates the instance this
        /// way before filling properties when reading XML.
        /// </summary>
        public MediaOpt()
        {
        }

        /// <summary>
        /// The arguments come retention type first, then day count, which is the reverse of the
        /// assignment order below; both are strings, so swapping them at a call site compiles and
        /// silently exchanges the two attributes.
        /// </summary>
        public MediaOpt(string retentionJobType, string numberofDays)
        {
            this.NumberofDays = numberofDays;
            this.RetentionJobType = retentionJobType;
        }
    }
}
