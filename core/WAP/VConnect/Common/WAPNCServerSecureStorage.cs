namespace SelbeLix.WAP.VConnect.Common
{
    /// <summary>
    /// Names under which the vConnect database name and persistence connection string are stored in
    /// the app settings (read by the start to decide whether the subscriptions notifier runs).
    /// </summary>
    public static class WAPNCServerSecureStorage
    {
        public const string TagIdDBName = "DBName";

        public const string TagIdApplicationPersistenceConnectionString = "ApplicationPersistenceConnectionString";
    }
}
