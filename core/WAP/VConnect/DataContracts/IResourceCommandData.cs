/*
 * Declares the contract for a stored resource command: the script it runs, its parameter
 * definitions as JSON, approval and deployment flags, the connection it belongs to, and a way to
 * read named custom properties.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface IResourceCommandData
    {
        ConnectionTypeEnum ConnectionType { get; set; }
        /// <summary>
        /// Type and Scope are nullable and read-only here, so callers must handle a missing value
        /// and cannot assign one through this contract.
        /// </summary>
        ResourceCommandType? Type { get; }
        ResourceCommandScope? Scope { get; }
        int CommandId { get; set; }
        string DisplayName { get; set; }
        string ScriptPath { get; set; }
        string ParamDefJson { get; set; }
        string Description { get; set; }
        bool IsApprovalRequired { get; set; }
        bool IsAutoDeployOnApproval { get; set; }
        int ConnectionId { get; set; }
        string ResourceType { get; set; }
        string ResourceStatus { get; set; }
        ResourceCommandSource Source { get; set; }
        bool IsDisabled { get; set; }
        bool IsEncrypted { get; set; }
        string GetCustomProperty(string name);
    }
}
