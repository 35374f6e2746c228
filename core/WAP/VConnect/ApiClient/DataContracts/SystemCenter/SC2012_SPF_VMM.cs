namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.SystemCenter {
    using System.Xml.Serialization;
    using System.Collections.Generic;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Clouds {
        
        private List<CloudQuotas> itemsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Cloud", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public List<CloudQuotas> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CloudQuotas {
        
        private List<Quota> quotaField;
        
        private string idField;
        
        private string stampIdField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Quota", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public List<Quota> Quota {
            get {
                return this.quotaField;
            }
            set {
                this.quotaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StampId {
            get {
                return this.stampIdField;
            }
            set {
                this.stampIdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class Quota {
        
        private string roleVMCountField;
        
        private string memberVMCountField;
        
        private string roleCPUCountField;
        
        private string memberCPUCountField;
        
        private string roleMemoryMBField;
        
        private string memberMemoryMBField;
        
        private string roleStorageGBField;
        
        private string memberStorageGBField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RoleVMCount {
            get {
                return this.roleVMCountField;
            }
            set {
                this.roleVMCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MemberVMCount {
            get {
                return this.memberVMCountField;
            }
            set {
                this.memberVMCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RoleCPUCount {
            get {
                return this.roleCPUCountField;
            }
            set {
                this.roleCPUCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MemberCPUCount {
            get {
                return this.memberCPUCountField;
            }
            set {
                this.memberCPUCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RoleMemoryMB {
            get {
                return this.roleMemoryMBField;
            }
            set {
                this.roleMemoryMBField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MemberMemoryMB {
            get {
                return this.memberMemoryMBField;
            }
            set {
                this.memberMemoryMBField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RoleStorageGB {
            get {
                return this.roleStorageGBField;
            }
            set {
                this.roleStorageGBField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MemberStorageGB {
            get {
                return this.memberStorageGBField;
            }
            set {
                this.memberStorageGBField = value;
            }
        }
    }
}
