using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    /// <summary>
    /// ResourceCommandData represents a management command to be send to a particular resource through VConnect Agent. 
    /// it is basically a sql powershell command that gets executed on VMM host not on target VMM VM/Host/Cloud.
    /// Per Resource provider(VMM) we have pre-defined set of commands, that VConnect communicates with.
    /// </summary>
    [Table("ResourceCommands")]
    public class ResourceCommandData : DataWithCustomPropertiesBase, IResourceCommandData
    {
        /// <summary>
        /// Nullable backing fields let the Type and ConnectionType getters report Unknown instead
        /// of null when nothing has been set.
        /// </summary>
        private ResourceCommandType? _commandTypeValue;
        private ResourceCommandScope? _commandScopeValue;
        private ConnectionTypeEnum? _connectionTypeValue;

        /// <summary>
        /// Gets or sets the unique VConnect ID for the rules command.
        /// </summary>
        /// <remarks>
        /// This is unique identifier of a resource command across all VConnect resources and only
        /// used inside the VConnect database.
        /// </remarks>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int CommandId
        {
            get;
            set;
        }

        /// <summary>
        /// UI friendly display name for the resource command to appear in UI.
        /// </summary>
        [MaxLength(128)]
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Path to the resource command script name from the VConnect Setup directory.
        /// </summary>
        [MaxLength(1000)]
        public string ScriptPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the JSON defining the Resource Command Parameter Definition.
        /// The schema of this JSON is dependent upon the Resource Command Type.
        /// Refer to Public.Contracts.ResourceCommandParamDefs namespace for exact
        /// schema definition.
        /// </summary>
        public string ParamDefJson
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies the type of action this command invokes on the resource component.
        /// </summary>
        public ResourceCommandType? Type
        {
            get
            {
                // The getter never returns null, so TypeString always renders an enum name.
                return _commandTypeValue ?? ResourceCommandType.Unknown;
            }
            set
            {
                _commandTypeValue = value;
            }
        }

        public string TypeString
        {
            get
            {
                return Type.ToString();
            }
            set
            {
                // Null or unparsable text is ignored and keeps the current type.
                if (value != null)
                {
                    ResourceCommandType typeValue;

                    if (Enum.TryParse(value, out typeValue))
                    {
                        if (Type != typeValue)
                        {
                            Type = typeValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Specifies the Scope of the resource command. The scope refers to the applicability (on which UI element having this scope) of the command on the resource component.
        /// </summary>
        public ResourceCommandScope? Scope
        {
            // Scope has no default, unlike Type: when unset, ScopeString reads as an empty string.
            get;
            set;
        }

        [MaxLength(128)]
        public string ScopeString
        {
            get
            {
                return Scope.ToString();
            }
            set
            {
                if (value != null)
                {
                    ResourceCommandScope scopeValue;

                    // Unparsable text is ignored and keeps the current scope.
                    if (Enum.TryParse(value, out scopeValue))
                    {
                        if (Scope != scopeValue)
                        {
                            Scope = scopeValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the optional description of the command.
        /// </summary>
        [MaxLength(2048)]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the boolean flag specifying whether an approval is required to completed this command.
        /// </summary>
        public bool IsApprovalRequired
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the boolean flag specifying whether the command will be auto deployed when approved.
        /// </summary>
        public bool IsAutoDeployOnApproval
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection id with which this command is associated.
        /// </summary>
        public int ConnectionId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the <see cref="ConnectionTypeEnum"/> of this command.
        /// </summary>
        public ConnectionTypeEnum? ConnectionType
        {
            get
            {
                return _connectionTypeValue ?? ConnectionTypeEnum.Unknown;
            }
            set
            {
                _connectionTypeValue = value;
            }
        }

        #region Implement IResourceCommandData

        [NotMapped]
        ConnectionTypeEnum IResourceCommandData.ConnectionType
        {
            // Safe to unwrap because the getter substitutes Unknown for null.
            get { return ConnectionType.Value; }
            set { ConnectionType = value; }
        }

        ResourceCommandScope? IResourceCommandData.Scope
        {
            get { return Scope; }
        }

        #endregion

        public string ResourceType
        {
            get;
            set;
        }

        public string ResourceStatus
        {
            get;
            set;
        }
        
        public ResourceCommandSource Source
        {
            get;
            set;
        }

        public bool IsDisabled
        {
            get;
            set;
        }

        public bool IsEncrypted
        {
            get;
            set;
        }

        public ResourceCommandData()
        {
        }

        /// <summary>
        /// Builds the entity from API input by copying the matching members through the mapper.
        /// </summary>
        public ResourceCommandData(ResourceCommandInput data)
            : this()
        {
            DataMapper.Map<ResourceCommandInput, ResourceCommandData>(data, this);
        }
    }
}
