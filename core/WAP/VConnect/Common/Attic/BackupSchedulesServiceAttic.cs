/*
 * Declares an internal class in the Attic namespace that has no members.
 */
namespace SelbeLix.WAP.VConnect.Common.Attic
{
    internal class BackupSchedulesServiceAttic
    {
    }
}
