using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;

namespace SelbeLix.WAP.VConnect.DataContracts.Assets
{
    /// <summary>
    /// An automation asset to store: its name, type, scope and settings (JSON, optionally
    /// encrypted).
    /// </summary>
    public class AutomationAssetInfoIn : IAutomationAssetData
    {
        public string Name { get; set; }
        public AssetType Type { get; set; }
        public string SubType { get; set; }
        public AssetScopeType Scope { get; set; }
        public string ScopeId { get; set; }
        public string SettingsJson { get; set; }
        public bool IsSettingsEncrypted { get; set; }
    }

    /// <summary>
    /// An automation asset as listed to the portals, copied from the stored asset.
    /// </summary>
    public class AutomationAssetInfoOut : AutomationAssetInfoIn
    {
        public AutomationAssetInfoOut()
        {
        }

        public AutomationAssetInfoOut(IAutomationAssetData data)
        {
            DataMapper.Map(data, this);
        }
    }
}
