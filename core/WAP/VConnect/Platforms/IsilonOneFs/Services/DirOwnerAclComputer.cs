using System.Collections.Generic;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services
{
    /// <summary>
    /// The OneFS access rights given to read-write and read-only identities. An entry holding any
    /// of DirReadWriteAcls is read as read-write.
    /// </summary>
    public static class DirAccessRightsConstants
    {
        public static readonly List<string> DirReadAcls = new List<string> { "dir_gen_read", "dir_gen_execute" };

        public static readonly List<string> DirReadWriteAcls = new List<string> { "dir_gen_write", "dir_gen_all" };
    }

    /// <summary>
    /// Builds the ACL update a shared folder is sent: its owner, and one entry added or deleted
    /// per identity of the given lists, inherited by the folder's files and sub-folders.
    /// </summary>
    public static class DirOwnerAclComputer
    {
        public static SetIsilonDirectoryAcl GetIsilonDirectoryAcl(string owner, DirAclIdentities identitiesToAdd, DirAclIdentities identitiesToRemove)
        {
            var acl = new SetIsilonDirectoryAcl
            {
                authoritative = "acl",
                action = "update",
                owner = new IsilonTrustee { name = owner, type = "user" }
            };

            AddEntries(acl, identitiesToAdd, "add");
            AddEntries(acl, identitiesToRemove, "delete");
            return acl;
        }

        private static void AddEntries(SetIsilonDirectoryAcl acl, DirAclIdentities identities, string op)
        {
            var readWrite = new List<string>(DirAccessRightsConstants.DirReadAcls) { "dir_gen_write" };
            AddEntries(acl, identities.RwGroupIdentities, "group", readWrite, op);
            AddEntries(acl, identities.RoGroupIdentities, "group", DirAccessRightsConstants.DirReadAcls, op);
            AddEntries(acl, identities.RwUserIdentities, "user", readWrite, op);
            AddEntries(acl, identities.RoUserIdentities, "user", DirAccessRightsConstants.DirReadAcls, op);
        }

        private static void AddEntries(SetIsilonDirectoryAcl acl, List<string> names, string type, List<string> rights, string op)
        {
            foreach (var name in names)
            {
                acl.acl.Add(new IsilonAce
                {
                    trustee = new IsilonTrustee { name = name, type = type },
                    accesstype = "allow",
                    accessrights = new List<string>(rights),
                    inherit_flags = new List<string> { "object_inherit", "container_inherit" },
                    op = op
                });
            }
        }
    }
}
