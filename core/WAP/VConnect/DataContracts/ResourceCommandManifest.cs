/*
 * Describes a resource command for a connection type: its display name, script path, type, scope,
 * approval settings and parameter definition. When built from stored command data, it decodes the
 * stored parameter definition JSON and passes the result through SanitizeSecureString before
 * keeping it.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class ResourceCommandManifest : InfoBase
    {
        public ConnectionTypeEnum ConnectionType { get; set; }
        public string DisplayName { get; set; }
        public string ScriptPath { get; set; }
        public ResourceCommandType? Type { get; set; }
        public ResourceCommandScope? Scope { get; set; }
        public bool IsApprovalRequired { get; set; }
        public bool IsAutoDeployOnApproval { get; set; }
        public bool IsNeededForNewConnection { get; set; }
        public SelbeLix.WAP.Common.ParamDef ParamDef { get; set; }   //we store JSON version of this param def in the database. ParamDefJson
        public string ScriptText { get; set; }

        public string ResourceType { get; set; }    //cloud service for azure connection
        public string ResourceStatus { get; set; }  // deployed or nonexist

        public ResourceCommandManifest()
        {
        }

        public ResourceCommandManifest(IResourceCommandData c)
        {
            // IsNeededForNewConnection, ScriptText, ResourceType and ResourceStatus are not copied
            // and keep their defaults.
            ConnectionType = c.ConnectionType;
            DisplayName = c.DisplayName;
            ScriptPath = c.ScriptPath;
            Type = c.Type;
            Scope = c.Scope;
            IsApprovalRequired = c.IsApprovalRequired;
            IsAutoDeployOnApproval = c.IsAutoDeployOnApproval;
            // GetParamDef gets the record's IsEncrypted flag along with the JSON. Its result then
            // goes through SanitizeSecureString before it is stored.
            ParamDef = ParamDefHelper.SanitizeSecureString(ParamDefHelper.GetParamDef(c.ParamDefJson, c.IsEncrypted));
        }
    }
}
