namespace SelbeLix.WAP.VConnect.Api.Utility
{
    /// <summary>
    /// Keys of the request's HttpContext.Items that SelbeLixApi sets while authenticating a call.
    /// ConfigSetting is the key ConfigSettingDataStore.Default reads back.
    /// </summary>
    public static class HttpContextItemKeyConstants
    {
        public const string CurrentUser = "CurrentUser";
        public const string CurrentUserRoles = "CurrentUserRoles";
        public const string ConnectedUserInfo = "ConnectedUserInfo";
        public const string ConfigSetting = "ConfigSetting";
        public const string OrgName = "OrgName";
        public const string RepositoryKeySuffix = "RepositoryKeySuffix";
        public const string WapAdminUserName = "WapAdminUserName";
    }
}
