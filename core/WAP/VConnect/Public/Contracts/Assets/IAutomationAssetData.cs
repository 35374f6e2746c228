using System;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Assets
{
    /// <summary>
    /// The data object represents a VB script/string/incrmental/credential kind K/V pair
    /// Data Object represents a row in the table, following fields are unique in the
    /// table Assets.
    /// 1. Name
    /// 2. Type
    /// 3. Scope
    /// 4. ScopeId
    /// This interface cannot be used independently as we need the concrete implementation
    /// type of the settings object. It should be used in as a generic
    /// </summary>
    public interface IAutomationAssetData
	{
		/// <summary>
		/// Name of the asset
		/// </summary>
		string Name { get; set; }
        /// <summary>
        /// One of enum AssetType
        /// </summary>
        AssetType Type { get; set; }
        /// <summary>
        /// One of enum AssetScope
        /// </summary>
        AssetScopeType Scope { get; set;  }
        /// <summary>
        /// Corresponding string equivalent for the ScopeType
        /// </summary>
        string ScopeId { get; set; }
        /// <summary>
        /// Sub type for a given type of asset, i.e For type of
        /// variable it is one of the datatype string/boolean/number
        /// </summary>
        string SubType { get; set; }
        /// <summary>
        /// JSON document which represents the settings for a specific
        /// asset die, this needs to be deserialized using deserializer for 
        /// that setting
        /// </summary>
        string SettingsJson { get; set; }
        /// <summary>
        /// Is the setting JSON encrypted at rest, the settings serializer
        /// will encrypt/decrypt these settings at rest
        /// </summary>
        bool IsSettingsEncrypted { get; set; }
	}
}
