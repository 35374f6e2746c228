using System;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Assets
{
    /// <summary>
    /// Asset Type.
    /// </summary>
    public enum AssetType
	{
        /// <summary>
        /// Single variable
        /// </summary>
        Variable = 0,
		/// <summary>
		/// Credential with Username and password fields
		/// </summary>
		PowerShellCredential = 100,
		/// <summary>
		/// Asset of type powershell script
		/// </summary>
		PowerShellScript = 1000
	}
    /// <summary>
    /// Asset Scope Type.
    /// </summary>
    public enum AssetScopeType
	{
		/// <summary>
		/// Assets can be defined globally and they will be available to any subscripion and tenant
		/// ScopeId will be null for Global scoped assets.
		/// </summary>
		Global=0,
		/// <summary>
		/// Assets of one operations provider (ScopeId names it).
		/// </summary>
		Provider=1,
		/// <summary>
		/// Assets of one platform connection (ScopeId names it).
		/// </summary>
		Connection=2
	}

    /// <summary>
    /// Available variable types
    /// </summary>
    public static class VariableAssetSubTypes
    {
        /// <summary>
        /// String variable
        /// </summary>
        public const string StringVariable = "String";
        /// <summary>
        /// Boolean variable
        /// </summary>
        public const string BooleanVariable = "Boolean";
        /// <summary>
        /// Number variable
        /// </summary>
        public const string NumberVariable = "Number";
    }
}
