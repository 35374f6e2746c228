using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS
{
    // The OneFS (Isilon) shared-folder contracts. Classes without members are named by their
    // callers (platform 059, API client 051) only in signatures so far.
    /// <summary>
    /// A shared folder as listed to the portals: its name, UNC root, access identities (comma
    /// separated) and quota usage.
    /// </summary>
    public class SharedFolderOut
    {
        public string Name { get; set; }
        public string RootUNC { get; set; }
        public string RwGroupIdentities { get; set; }
        public string RoGroupIdentities { get; set; }
        public string RwUserIdentities { get; set; }
        public string RoUserIdentities { get; set; }
        public DirQuotaUsage QuotaUsage { get; set; }
    }

    /// <summary>
    /// A shared folder to create or update: its name and path, and the identities (comma
    /// separated) with read-write or read-only access.
    /// </summary>
    public class SharedFolderIn
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string RwGroupIdentities { get; set; }
        public string RoGroupIdentities { get; set; }
        public string RwUserIdentities { get; set; }
        public string RoUserIdentities { get; set; }
    }

    /// <summary>
    /// The OneFS cluster a connection reaches and its login.
    /// </summary>
    public class IsilonSettingData
    {
        public string OneFSClusterUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The group and user identities with read-write and read-only access to a directory.
    /// </summary>
    public class DirAclIdentities
    {
        public List<string> RwGroupIdentities { get; set; }
        public List<string> RoGroupIdentities { get; set; }
        public List<string> RwUserIdentities { get; set; }
        public List<string> RoUserIdentities { get; set; }

        public string RwGroupIdentitiesCsv { get { return ToCsv(RwGroupIdentities); } }
        public string RoGroupIdentitiesCsv { get { return ToCsv(RoGroupIdentities); } }
        public string RwUserIdentitiesCsv { get { return ToCsv(RwUserIdentities); } }
        public string RoUserIdentitiesCsv { get { return ToCsv(RoUserIdentities); } }

        public DirAclIdentities()
        {
        }

        public DirAclIdentities(List<string> rwGroupIdentities, List<string> roGroupIdentities, List<string> rwUserIdentities, List<string> roUserIdentities)
        {
            RwGroupIdentities = rwGroupIdentities;
            RoGroupIdentities = roGroupIdentities;
            RwUserIdentities = rwUserIdentities;
            RoUserIdentities = roUserIdentities;
        }

        private static string ToCsv(List<string> identities)
        {
            return identities == null ? string.Empty : string.Join(",", identities);
        }
    }

    public class DirAcls
    {
    }

    public class DirAcl
    {
    }

    public class DirQuotaUsage
    {
    }

    public class FileShareManagementResult
    {
    }

    public class IsilonDirectoryQuotaWithUsage
    {
    }

    public class IsilonDirectoryQuotas
    {
    }

    public class IsilonDirectoryQuota
    {
    }

    public class ChildItems
    {
    }

    public class IsilonDirectoryAttributes
    {
    }

    public class SetIsilonDirectoryAcl
    {
    }

    public class IsilonErrors
    {
    }

    /// <summary>
    /// A tenant subscription's shared folders, its folder quota and the quota usage.
    /// </summary>
    public class TenantSubscriptionSharedFolders
    {
        public string Subscription_Id { get; set; }
        public string TenantName { get; set; }
        public int MaxSharedFoldersQuota { get; set; }
        public bool IsSharedFoldersQuotaAtSubscriptionLevel { get; set; }
        public List<SharedFolderOut> Projects { get; set; }
        public DirQuotaUsage QuotaUsage { get; set; }
    }

    public class CifsShareOut
    {
    }

    public class CifsShareIn
    {
    }

    public class CifsShareUpdateDef
    {
    }

    public class NfsExport
    {
    }

    public class NfsExportIn
    {
    }

    public class NfsExportUpdate
    {
    }
}
