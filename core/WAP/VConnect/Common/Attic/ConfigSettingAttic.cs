/*
 * Imports contract namespaces and declares an internal class that has no members.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.Attic
{
    internal class ConfigSettingAttic
    {
    }
}
