/*
 * Supplies script server details for PowerShell runs, including a vSphere PowerCLI variant
 * defaulting to a 32-bit shell, plus a scripts directory and cleanup.
 */
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Platforms.Common.ConfigSetting
{
    public interface IServerInfoFactory
    {
        string ScriptsBaseDir { get; }
        ScriptServerInfo GetVSpherePowerCLIServerInfo(IAdditionalConfigSettings additionalSettings, bool isUse32BitShell = true);
        ScriptServerInfo GetServerInfo();
        void Cleanup();
    }
}
