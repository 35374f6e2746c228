namespace SelbeLix.WAP.VConnect.Api
{
    /// <summary>
    /// Names the tenant permission cache keeps apart (TenantUserPermissionsCacheManager).
    /// </summary>
    internal static partial class Consts
    {
        /// <summary>The group name PermissionManager adds to every user's identities (a hidden string of the code).</summary>
        public static readonly string DefaultGroupName = e.ry(-944095728);

        /// <summary>The default admin user (as AdminSettingsController names it).</summary>
        public const string DefaultAdminUsername = "admin";
    }
}
