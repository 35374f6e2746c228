using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.Assets
{
    /// <summary>
    /// An automation asset to store: its name, type, scope and settings (JSON, optionally
    /// encrypted).
    /// </summary>
    public class AutomationAssetInfoIn
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string SubType { get; set; }
        public ConnectionScope Scope { get; set; }
        public string ScopeId { get; set; }
        public string SettingsJson { get; set; }
        public bool IsSettingsEncrypted { get; set; }
    }

    /// <summary>
    /// An automation asset as listed to the portals.
    /// </summary>
    public class AutomationAssetInfoOut : AutomationAssetInfoIn
    {
    }
}
