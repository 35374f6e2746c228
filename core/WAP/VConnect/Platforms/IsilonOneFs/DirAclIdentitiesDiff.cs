/*
 * Holds two sets of directory ACL identities: those to add and those to remove.
 */
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs
{
    internal class DirAclIdentitiesDiff
    {
        public DirAclIdentities ToAdd { get; set; }

        public DirAclIdentities ToRemove { get; set; }
    }
}
