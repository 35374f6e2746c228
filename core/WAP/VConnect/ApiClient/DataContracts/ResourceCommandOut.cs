/*
 * Presents a resource command with most of the settings found in ResourceCommandInput, but with
 * type and scope as strings, plus whether the command is published and under what name.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class ResourceCommandOut
    {
        /// <summary>
        /// The lower-case id, name and displayName are read-only views: CommandId 7 gives id "7"
        /// and name "7", and displayName mirrors DisplayName.
        /// </summary>
        public string id { get { return CommandId.ToString(); } }
        /// <summary>
        /// Fixed at "VMCustomCommand" for every instance and cannot be set.
        /// </summary>
        public string Type { get { return "VMCustomCommand"; } }
        public string name { get { return id; } }
        public string displayName { get { return DisplayName; } }

        public int CommandId { get; set; }

        public string DisplayName { get; set; }

        public string ScriptPath { get; set; }

        public string CommandTypeString { get; set; }

        public string CommandScopeString { get; set; }

        public bool IsApprovalRequired { get; set; }

        public bool IsAutoDeployOnApproval { get; set; }

        public int ConnectionId { get; set; }

        public string Description { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public SelbeLix.WAP.Common.ParamDef ParamDef { get; set; }

        public string ResourceType { get; set; }

        public string ResourceStatus { get; set; }

        public ResourceCommandSource Source { get; set; }

        public bool IsDisabled { get; set; }

        public bool IsCommandPublished { get; set; }

        public string PublishedName { get; set; }

        public int WorkFlowDefinitionId { get; set; }

        public int OperationTemplateId { get; set; }
    }
}
