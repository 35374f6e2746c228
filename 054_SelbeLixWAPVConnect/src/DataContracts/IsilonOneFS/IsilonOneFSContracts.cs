using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS
{
    public class SharedFolderOut
    {
    }

    public class SharedFolderIn
    {
    }

    public class IsilonSettingData
    {
    }

    public class DirAclIdentities
    {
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

    public class TenantSubscriptionSharedFolders
    {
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
