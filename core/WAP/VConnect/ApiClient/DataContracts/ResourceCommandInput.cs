/*
 * Carries a resource command's settings: display name, script path, description, approval and
 * auto-deploy flags, target connection, parameter definition and supplied parameters, resource
 * type and status, source, disabled flag, and workflow and operation template ids.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class ResourceCommandInput
    {
        public int CommandId { get; set; }

        public string DisplayName { get; set; }

        public string ScriptPath { get; set; }

        /// <summary>
        /// Type and Scope are nullable, so a request can leave them unset, unlike the plain enum
        /// Source.
        /// </summary>
        public ResourceCommandType? Type { get; set; }

        public ResourceCommandScope? Scope { get; set; }

        public string Description { get; set; }

        public bool IsApprovalRequired { get; set; }

        public bool IsAutoDeployOnApproval { get; set; }

        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public bool IsUpdateParamDefOnly { get; set; }

        public SelbeLix.WAP.Common.ParamDef ParamDef { get; set; }

        public List<SelbeLix.WAP.Common.ParameterIn> ParametersIn { get; set; }

        public string ResourceType { get; set; }

        public string ResourceStatus { get; set; }

        public ResourceCommandSource Source { get; set; }

        public bool IsDisabled { get; set; }

        public int WorkFlowDefinitionId { get; set; }

        public int OperationTemplateId { get; set; }
    }
}
