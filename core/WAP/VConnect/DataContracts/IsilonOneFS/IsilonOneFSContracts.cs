using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS
{
    // The OneFS (Isilon) shared-folder contracts. Classes without members are named by their
    // callers (the IsilonOneFs platform, the vConnect API client) only in signatures so far.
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
        public long? Size { get; set; }
        public string Owner { get; set; }
        public string LastModified { get; set; }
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

    /// <summary>
    /// A directory's owner and access entries as the file share layer reads them.
    /// </summary>
    public class DirAcls
    {
        public DirUser Owner { get; set; }
        public List<DirAcl> Acls { get; set; } = new List<DirAcl>();
    }

    /// <summary>
    /// One access entry: its user or group, its rights (comma separated) and whether they only read.
    /// </summary>
    public class DirAcl
    {
        public DirUser User { get; set; }
        public string AccessRights { get; set; }
        public bool IsReadOnly { get; set; }
    }

    /// <summary>
    /// A user or group; Type is "user" or "group".
    /// </summary>
    public class DirUser
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// A directory quota and its usage in bytes; HardQuota -1 means not enforced.
    /// </summary>
    public class DirQuotaUsage
    {
        public string Id { get; set; }
        public string RootPath { get; set; }
        public string Path { get; set; }
        public long HardQuota { get; set; }
        public long Nodes { get; set; }
        public long UsedLogical { get; set; }
        public long UsedPhysical { get; set; }
    }

    public class FileShareManagementResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }

        public FileShareManagementResult(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }
    }

    // The OneFS REST bodies below keep the JSON names the cluster uses (lower case).

    /// <summary>
    /// A directory quota (platform/1/quota/quotas); a null hard threshold means unlimited.
    /// </summary>
    public class IsilonDirectoryQuota
    {
        public string path { get; set; }
        public bool? enforced { get; set; }
        public IsilonQuotaThresholds thresholds { get; set; } = new IsilonQuotaThresholds();
    }

    public class IsilonQuotaThresholds
    {
        public long? hard { get; set; }
        public bool? hard_exceeded { get; set; }
    }

    /// <summary>
    /// A directory quota as listed, with its id and usage.
    /// </summary>
    public class IsilonDirectoryQuotaWithUsage : IsilonDirectoryQuota
    {
        public string id { get; set; }
        public bool? include_snapshots { get; set; }
        public string type { get; set; }
        public IsilonQuotaUsage usage { get; set; }
    }

    public class IsilonQuotaUsage
    {
        public long inodes { get; set; }
        public long logical { get; set; }
        public long physical { get; set; }
    }

    public class IsilonDirectoryQuotas
    {
        public List<IsilonDirectoryQuotaWithUsage> quotas { get; set; } = new List<IsilonDirectoryQuotaWithUsage>();
    }

    /// <summary>
    /// A directory listing (namespace/{path}).
    /// </summary>
    public class ChildItems
    {
        public List<ChildItem> children { get; set; } = new List<ChildItem>();
    }

    public class ChildItem
    {
        public string name { get; set; }
        public long? size { get; set; }
        public string owner { get; set; }
        public string last_modified { get; set; }
    }

    /// <summary>
    /// A directory's metadata attributes (namespace/{path}?metadata).
    /// </summary>
    public class IsilonDirectoryAttributes
    {
        public List<IsilonDirectoryAttribute> attrs { get; set; } = new List<IsilonDirectoryAttribute>();
    }

    public class IsilonDirectoryAttribute
    {
        public string name { get; set; }
        public string value { get; set; }
        public string op { get; set; }
        public string ns { get; set; }
    }

    public class SetIsilonDirectoryAttributes
    {
        public string action { get; set; }
        public List<IsilonDirectoryAttribute> attrs { get; set; }
    }

    /// <summary>
    /// A directory's owner and access list (namespace/{path}?acl), as read and as sent.
    /// </summary>
    public class SetIsilonDirectoryAcl
    {
        public string authoritative { get; set; }
        public string action { get; set; }
        public IsilonTrustee owner { get; set; }
        public List<IsilonAce> acl { get; set; } = new List<IsilonAce>();
    }

    public class IsilonTrustee
    {
        public string name { get; set; }
        public string type { get; set; }
    }

    public class IsilonAce
    {
        public IsilonTrustee trustee { get; set; }
        public string accesstype { get; set; }
        public List<string> accessrights { get; set; }
        public List<string> inherit_flags { get; set; }
        public string op { get; set; }
    }

    /// <summary>
    /// The error list a OneFS fault carries.
    /// </summary>
    public class IsilonErrors
    {
        public List<IsilonError> errors { get; set; } = new List<IsilonError>();
    }

    public class IsilonError
    {
        public string code { get; set; }
        public string message { get; set; }

        public bool IsNotFound()
        {
            return code == "AEC_NOT_FOUND";
        }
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
