/*
 * Entity row for an automation asset, keyed by its Name (at most 128 characters), with its type,
 * subtype, scope and settings JSON, plus a flag for whether those settings are encrypted.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using System.ComponentModel.DataAnnotations;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.Assets
{
    public class AutomationAssetData : IAutomationAssetData
    {
        [Key]
        [MaxLength(128)]
        public string Name { get; set; }
        public AssetType Type { get; set; }
        [MaxLength(128)]
        public string SubType { get; set; }
        public AssetScopeType Scope { get; set; }

        [MaxLength(128)]
        public string ScopeId { get; set; }

        public string SettingsJson { get; set; }

        public bool IsSettingsEncrypted { get; set; }

        public AutomationAssetData()
        {

        }
        /// <summary>
        /// Fills a new row from any IAutomationAssetData through DataMapper.Map.
        /// </summary>
        public AutomationAssetData(IAutomationAssetData dataIn)
        {
            DataMapper.Map(dataIn, this);
        }
    }
}
