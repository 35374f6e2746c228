namespace SelbeLix.WAP.SpfClient.SpfService {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Services.Common;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    
    
    [EntitySetAttribute("StaticIPAddressPools")]
    [DataServiceKeyAttribute(new string[] {"ID", "StampId"})]
    public class StaticIPAddressPool : INotifyPropertyChanged {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _EnableNetBIOS;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _IsFullyCached;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _IsIPv4;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _IsMulticastPool;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _IsViewOnly;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<bool> _MarkedForDeletion;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<System.DateTime> _ExternalSyncTime;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<int> _VLanID;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _AvailableAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _AvailableDIPAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _AvailableVIPAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _ReservedAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _TotalAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _TotalDIPAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _TotalVIPAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _UnassignedAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _UnassignedDIPAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<decimal> _UnassignedVIPAddresses;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _AddressFamily;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _Description;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _DNSSuffix;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _IPAddressRangeEnd;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _IPAddressRangeStart;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _IPAddressReservedSet;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _Name;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _Subnet;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _VIPAddressSet;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _NetworkEntityAccessType;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Collections.ObjectModel.ObservableCollection<string> _DNSSearchSuffixes = new System.Collections.ObjectModel.ObservableCollection<string>();
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Collections.ObjectModel.ObservableCollection<string> _DNSServers = new System.Collections.ObjectModel.ObservableCollection<string>();

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Collections.ObjectModel.ObservableCollection<string> _WINSServers = new System.Collections.ObjectModel.ObservableCollection<string>();

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Collections.ObjectModel.ObservableCollection<string> _DefaultGatewayIPAddresses = new System.Collections.ObjectModel.ObservableCollection<string>();

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Guid _StampId;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Guid _ID;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<System.Guid> _ExternalId;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<System.Guid> _VMSubnetId;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<System.Guid> _LogicalNetworkDefinitionId;

        /// <summary>
        /// Create a new StaticIPAddressPool object.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static StaticIPAddressPool CreateStaticIPAddressPool(ObservableCollection<string> dNSSearchSuffixes, ObservableCollection<string> dNSServers, ObservableCollection<string> wINSServers, ObservableCollection<string> defaultGatewayIPAddresses, System.Guid stampId, System.Guid ID) {
            StaticIPAddressPool staticIPAddressPool = new StaticIPAddressPool();
            if ((dNSSearchSuffixes == null)) {
                throw new System.ArgumentNullException("dNSSearchSuffixes");
            }
            staticIPAddressPool.DNSSearchSuffixes = dNSSearchSuffixes;
            if ((dNSServers == null)) {
                throw new System.ArgumentNullException("dNSServers");
            }
            staticIPAddressPool.DNSServers = dNSServers;
            if ((wINSServers == null)) {
                throw new System.ArgumentNullException("wINSServers");
            }
            staticIPAddressPool.WINSServers = wINSServers;
            if ((defaultGatewayIPAddresses == null)) {
                throw new System.ArgumentNullException("defaultGatewayIPAddresses");
            }
            staticIPAddressPool.DefaultGatewayIPAddresses = defaultGatewayIPAddresses;
            staticIPAddressPool.StampId = stampId;
            staticIPAddressPool.ID = ID;
            return staticIPAddressPool;
        }
        
        /// <summary>
        /// There are no comments for Property EnableNetBIOS in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> EnableNetBIOS {
            get {
                return this._EnableNetBIOS;
            }
            set {
                this._EnableNetBIOS = value;
                this.OnPropertyChanged("EnableNetBIOS");
            }
        }
        
        /// <summary>
        /// There are no comments for Property IsFullyCached in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> IsFullyCached {
            get {
                return this._IsFullyCached;
            }
            set {
                this._IsFullyCached = value;
                this.OnPropertyChanged("IsFullyCached");
            }
        }
        
        /// <summary>
        /// There are no comments for Property IsIPv4 in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> IsIPv4 {
            get {
                return this._IsIPv4;
            }
            set {
                this._IsIPv4 = value;
                this.OnPropertyChanged("IsIPv4");
            }
        }
        
        /// <summary>
        /// There are no comments for Property IsMulticastPool in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> IsMulticastPool {
            get {
                return this._IsMulticastPool;
            }
            set {
                this._IsMulticastPool = value;
                this.OnPropertyChanged("IsMulticastPool");
            }
        }
        
        /// <summary>
        /// There are no comments for Property IsViewOnly in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> IsViewOnly {
            get {
                return this._IsViewOnly;
            }
            set {
                this._IsViewOnly = value;
                this.OnPropertyChanged("IsViewOnly");
            }
        }
        
        /// <summary>
        /// There are no comments for Property MarkedForDeletion in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<bool> MarkedForDeletion {
            get {
                return this._MarkedForDeletion;
            }
            set {
                this._MarkedForDeletion = value;
                this.OnPropertyChanged("MarkedForDeletion");
            }
        }
        
        /// <summary>
        /// There are no comments for Property ExternalSyncTime in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<System.DateTime> ExternalSyncTime {
            get {
                return this._ExternalSyncTime;
            }
            set {
                this._ExternalSyncTime = value;
                this.OnPropertyChanged("ExternalSyncTime");
            }
        }
        
        /// <summary>
        /// There are no comments for Property VLanID in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<int> VLanID {
            get {
                return this._VLanID;
            }
            set {
                this._VLanID = value;
                this.OnPropertyChanged("VLanID");
            }
        }
        
        /// <summary>
        /// There are no comments for Property AvailableAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> AvailableAddresses {
            get {
                return this._AvailableAddresses;
            }
            set {
                this._AvailableAddresses = value;
                this.OnPropertyChanged("AvailableAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property AvailableDIPAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> AvailableDIPAddresses {
            get {
                return this._AvailableDIPAddresses;
            }
            set {
                this._AvailableDIPAddresses = value;
                this.OnPropertyChanged("AvailableDIPAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property AvailableVIPAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> AvailableVIPAddresses {
            get {
                return this._AvailableVIPAddresses;
            }
            set {
                this._AvailableVIPAddresses = value;
                this.OnPropertyChanged("AvailableVIPAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property ReservedAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> ReservedAddresses {
            get {
                return this._ReservedAddresses;
            }
            set {
                this._ReservedAddresses = value;
                this.OnPropertyChanged("ReservedAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property TotalAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> TotalAddresses {
            get {
                return this._TotalAddresses;
            }
            set {
                this._TotalAddresses = value;
                this.OnPropertyChanged("TotalAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property TotalDIPAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> TotalDIPAddresses {
            get {
                return this._TotalDIPAddresses;
            }
            set {
                this._TotalDIPAddresses = value;
                this.OnPropertyChanged("TotalDIPAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property TotalVIPAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> TotalVIPAddresses {
            get {
                return this._TotalVIPAddresses;
            }
            set {
                this._TotalVIPAddresses = value;
                this.OnPropertyChanged("TotalVIPAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property UnassignedAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> UnassignedAddresses {
            get {
                return this._UnassignedAddresses;
            }
            set {
                this._UnassignedAddresses = value;
                this.OnPropertyChanged("UnassignedAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property UnassignedDIPAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> UnassignedDIPAddresses {
            get {
                return this._UnassignedDIPAddresses;
            }
            set {
                this._UnassignedDIPAddresses = value;
                this.OnPropertyChanged("UnassignedDIPAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property UnassignedVIPAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<decimal> UnassignedVIPAddresses {
            get {
                return this._UnassignedVIPAddresses;
            }
            set {
                this._UnassignedVIPAddresses = value;
                this.OnPropertyChanged("UnassignedVIPAddresses");
            }
        }
        
        /// <summary>
        /// There are no comments for Property AddressFamily in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string AddressFamily {
            get {
                return this._AddressFamily;
            }
            set {
                this._AddressFamily = value;
                this.OnPropertyChanged("AddressFamily");
            }
        }
        
        /// <summary>
        /// There are no comments for Property Description in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string Description {
            get {
                return this._Description;
            }
            set {
                this._Description = value;
                this.OnPropertyChanged("Description");
            }
        }
        
        /// <summary>
        /// There are no comments for Property DNSSuffix in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string DNSSuffix {
            get {
                return this._DNSSuffix;
            }
            set {
                this._DNSSuffix = value;
                this.OnPropertyChanged("DNSSuffix");
            }
        }
        
        /// <summary>
        /// There are no comments for Property IPAddressRangeEnd in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string IPAddressRangeEnd {
            get {
                return this._IPAddressRangeEnd;
            }
            set {
                this._IPAddressRangeEnd = value;
                this.OnPropertyChanged("IPAddressRangeEnd");
            }
        }
        
        /// <summary>
        /// There are no comments for Property IPAddressRangeStart in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string IPAddressRangeStart {
            get {
                return this._IPAddressRangeStart;
            }
            set {
                this._IPAddressRangeStart = value;
                this.OnPropertyChanged("IPAddressRangeStart");
            }
        }
        
        /// <summary>
        /// There are no comments for Property IPAddressReservedSet in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string IPAddressReservedSet {
            get {
                return this._IPAddressReservedSet;
            }
            set {
                this._IPAddressReservedSet = value;
                this.OnPropertyChanged("IPAddressReservedSet");
            }
        }
        
        /// <summary>
        /// There are no comments for Property Name in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string Name {
            get {
                return this._Name;
            }
            set {
                this._Name = value;
                this.OnPropertyChanged("Name");
            }
        }
        
        /// <summary>
        /// There are no comments for Property Subnet in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string Subnet {
            get {
                return this._Subnet;
            }
            set {
                this._Subnet = value;
                this.OnPropertyChanged("Subnet");
            }
        }
        
        /// <summary>
        /// There are no comments for Property VIPAddressSet in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string VIPAddressSet {
            get {
                return this._VIPAddressSet;
            }
            set {
                this._VIPAddressSet = value;
                this.OnPropertyChanged("VIPAddressSet");
            }
        }
        
        /// <summary>
        /// There are no comments for Property NetworkEntityAccessType in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string NetworkEntityAccessType {
            get {
                return this._NetworkEntityAccessType;
            }
            set {
                this._NetworkEntityAccessType = value;
                this.OnPropertyChanged("NetworkEntityAccessType");
            }
        }
        
        /// <summary>
        /// There are no comments for Property DNSSearchSuffixes in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Collections.ObjectModel.ObservableCollection<string> DNSSearchSuffixes {
            get {
                return this._DNSSearchSuffixes;
            }
            set {
                this._DNSSearchSuffixes = value;
                this.OnPropertyChanged("DNSSearchSuffixes");
            }
        }
        
        /// <summary>
        /// There are no comments for Property DNSServers in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Collections.ObjectModel.ObservableCollection<string> DNSServers {
            get {
                return this._DNSServers;
            }
            set {
                this._DNSServers = value;
                this.OnPropertyChanged("DNSServers");
            }
        }

        /// <summary>
        /// There are no comments for Property WINSServers in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Collections.ObjectModel.ObservableCollection<string> WINSServers {
            get {
                return this._WINSServers;
            }
            set {
                this._WINSServers = value;
                this.OnPropertyChanged("WINSServers");
            }
        }
        
        /// <summary>
        /// There are no comments for Property DefaultGatewayIPAddresses in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Collections.ObjectModel.ObservableCollection<string> DefaultGatewayIPAddresses {
            get {
                return this._DefaultGatewayIPAddresses;
            }
            set {
                this._DefaultGatewayIPAddresses = value;
                this.OnPropertyChanged("DefaultGatewayIPAddresses");
            }
        }

        /// <summary>
        /// There are no comments for Property StampId in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Guid StampId {
            get {
                return this._StampId;
            }
            set {
                this._StampId = value;
                this.OnPropertyChanged("StampId");
            }
        }
        
        /// <summary>
        /// There are no comments for Property ID in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Guid ID {
            get {
                return this._ID;
            }
            set {
                this._ID = value;
                this.OnPropertyChanged("ID");
            }
        }
        
        /// <summary>
        /// There are no comments for Property ExternalId in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<System.Guid> ExternalId {
            get {
                return this._ExternalId;
            }
            set {
                this._ExternalId = value;
                this.OnPropertyChanged("ExternalId");
            }
        }

        /// <summary>
        /// There are no comments for Property VMSubnetId in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<System.Guid> VMSubnetId {
            get {
                return this._VMSubnetId;
            }
            set {
                this._VMSubnetId = value;
                this.OnPropertyChanged("VMSubnetId");
            }
        }
        
        /// <summary>
        /// There are no comments for Property LogicalNetworkDefinitionId in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<System.Guid> LogicalNetworkDefinitionId {
            get {
                return this._LogicalNetworkDefinitionId;
            }
            set {
                this._LogicalNetworkDefinitionId = value;
                this.OnPropertyChanged("LogicalNetworkDefinitionId");
            }
        }

        /// <summary>
        /// This event is raised when the value of the property is changed
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// This method is called when any property of the entity is changed.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        protected virtual void OnPropertyChanged(string property) {
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }
    
    [EntitySetAttribute("VMSubnets")]
    [DataServiceKeyAttribute(new string[] {"ID", "StampId"})]
    public class VMSubnet : INotifyPropertyChanged {
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _Name;
        
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _Subnet;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private string _VMNetworkName;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Guid _StampId;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Guid _ID;

        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private System.Nullable<System.Guid> _VMNetworkId;

        /// <summary>
        /// Create a new VMSubnet object.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public static VMSubnet CreateVMSubnet(System.Guid stampId, System.Guid ID) {
            VMSubnet vMSubnet = new VMSubnet();
            vMSubnet.StampId = stampId;
            vMSubnet.ID = ID;
            return vMSubnet;
        }
        
        /// <summary>
        /// There are no comments for Property Name in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string Name {
            get {
                return this._Name;
            }
            set {
                this._Name = value;
                this.OnPropertyChanged("Name");
            }
        }
        
        /// <summary>
        /// There are no comments for Property Subnet in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string Subnet {
            get {
                return this._Subnet;
            }
            set {
                this._Subnet = value;
                this.OnPropertyChanged("Subnet");
            }
        }

        /// <summary>
        /// There are no comments for Property VMNetworkName in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public string VMNetworkName {
            get {
                return this._VMNetworkName;
            }
            set {
                this._VMNetworkName = value;
                this.OnPropertyChanged("VMNetworkName");
            }
        }
        
        /// <summary>
        /// There are no comments for Property StampId in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Guid StampId {
            get {
                return this._StampId;
            }
            set {
                this._StampId = value;
                this.OnPropertyChanged("StampId");
            }
        }
        
        /// <summary>
        /// There are no comments for Property ID in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Guid ID {
            get {
                return this._ID;
            }
            set {
                this._ID = value;
                this.OnPropertyChanged("ID");
            }
        }
        
        /// <summary>
        /// There are no comments for Property VMNetworkId in the schema.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public System.Nullable<System.Guid> VMNetworkId {
            get {
                return this._VMNetworkId;
            }
            set {
                this._VMNetworkId = value;
                this.OnPropertyChanged("VMNetworkId");
            }
        }

        /// <summary>
        /// This event is raised when the value of the property is changed
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// This method is called when any property of the entity is changed.
        /// </summary>
        [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        protected virtual void OnPropertyChanged(string property) {
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }
}
