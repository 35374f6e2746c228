/*
 * Stores a VM template definition tied to one connection, with its parameter specs, and exposes it
 * through two interfaces. ConnectionType and TemplateType are nullable, yet their getters never
 * return null. An unset value reads as ConnectionTypeEnum.Unknown or as 0. Because of that, the
 * .Value call in the explicit IVMTemplateDefData.ConnectionType never meets null.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("UITemplateDefs")]
    public class VMTemplateDefData : DataWithCustomPropertiesBase, IVSphereVMTemplateDefData, IVMTemplateDefData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int VMTemplateId { get; set; }

        /// <summary>
        /// A base definition (its IsBase custom property), offered on every connection.
        /// </summary>
        [NotMapped]
        public bool IsBase => string.Equals(GetCustomProperty("IsBase"), "true", StringComparison.OrdinalIgnoreCase);
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }
        public OSPlatform Platform { get; set; }
        public string TemplateParamDefString { get; set; }
        public bool IsEncrypted { get; set; }
        public int ConnectionId { get; set; }
        public VSphereConnectionData Connection { get; set; }
        IVSphereConnectionData IVSphereVMTemplateDefData.Connection { get { return Connection; } }
        [InverseProperty("VMTemplateDef")]
        public virtual ICollection<VMTemplateParamSpecData> ParamSpecs { get; set; }

        [NotMapped]
        IEnumerable<IVMTemplateParamSpecData> IVSphereVMTemplateDefData.ParamSpecs { get { return ParamSpecs; } }

        public VMTemplateDefData()
        {

        }

        public VMTemplateDefData(IVSphereVMTemplateDefData data) : this()
        {
            DataMapper.Map<IVSphereVMTemplateDefData, VMTemplateDefData>(data, this);
        }

        public ConnectionTypeEnum? ConnectionType {
            get {
                var c = _connectionTypeValue;
                // Null reads as Unknown, so callers and ConnectionTypeString never see null. The
                // backing field can still hold null; only the getter substitutes.
                return c == null ? ConnectionTypeEnum.Unknown: c;
            }
            set {
                _connectionTypeValue = value;
            }
        }

        /// <summary>
        /// Reading gives the enum name, for example "Unknown" when unset. Writing uses
        /// Enum.TryParse. Null or unparsable text leaves the value as it is, so this setter can
        /// never store null.
        /// </summary>
        public string ConnectionTypeString {
            get {
                return ConnectionType.ToString();
            } 
            set {
                ConnectionTypeEnum val;
                if(value != null && Enum.TryParse(value, out val)) {
                    if(ConnectionType != val) {
                        ConnectionType = val;
                    }
                }
            }
        }
        private ConnectionTypeEnum? _connectionTypeValue;

        
        [NotMapped]
        IConnectionData IVMTemplateDefData.Connection { get => Connection; }
       
        [NotMapped]
        ConnectionTypeEnum IVMTemplateDefData.ConnectionType { get => this.ConnectionType.Value; set => this.ConnectionType = value; }
        public UITemplateType? TemplateType {
            get {
                var c = _templateTypeValue;
                // An unset type reads as value 0 of UITemplateType, whether or not that enum names
                // a member with that value.
                return c == null ? 0 : c;
            }
            set {
                _templateTypeValue = value;
            }
        }
        private UITemplateType? _templateTypeValue;

        /// <summary>
        /// Follows the same parse rules. Reading prints the name of the current type, or the number
        /// if no member has that value.
        /// </summary>
        public string TemplateTypeString {
            get {
                return TemplateType.ToString();
            }
            set {
                UITemplateType val;
                if (value != null && Enum.TryParse(value, out val)) {
                    if (TemplateType != val) {
                        TemplateType = val;
                    }
                }
            }
        }
    }
}
