namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Resource config type.
    /// </summary>
    public enum ResourceConfigType
    {
        /// <summary>
        /// Virtual Machine.
        /// </summary>
        VirtualMachine = 10,

        /// <summary>
        /// Virtual network.
        /// </summary>
        VirtualNetwork = 20,

        /// <summary>
        /// Backup Schedule.
        /// </summary>
        BackupSchedule = 30,

        /// <summary>
        /// Restore Point.
        /// </summary>
        RestorePoint = 40,

        /// <summary>
        /// IIS Website.
        /// </summary>
        IISWebsite = 15100,

        /// <summary>
        /// SqlServer.
        /// </summary>
        SqlServer = 15200,

        /// <summary>
        /// SqlDatabase.
        /// </summary>
        SqlDatabase = 15210,

        /// <summary>
        /// MySqlDatabase.
        /// </summary>
        MySqlDatabase = 16310,

        /// <summary>
        /// WapWebSite
        /// </summary>
        WapWebsite = 25101,

        /// <summary>
        /// Anything else.
        /// </summary>
        Other = 100000,

        /// <summary>
        /// A WAP website's connection string to a database server other than SQL Server or MySQL.
        /// </summary>
        WapWebsitesConnString = 25102
    }
}
