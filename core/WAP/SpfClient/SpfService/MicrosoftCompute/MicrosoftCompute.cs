using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Net;
using System.Data.Services.Client;

namespace SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute {
        /// <summary>
        /// There are no comments for OSProfile in the schema.
        /// </summary>
    
        public class OSProfile : INotifyPropertyChanged {
            
            /// <summary>
            /// There are no comments for Property ComputerNamePattern in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _ComputerNamePattern;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string ComputerNamePattern {
                get {
                    return this._ComputerNamePattern;
                }
                set {
                    this._ComputerNamePattern = value;
                    this.OnPropertyChanged("ComputerNamePattern");
                }
            }
            
            /// <summary>
            /// There are no comments for Property TimeZone in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _TimeZone;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string TimeZone {
                get {
                    return this._TimeZone;
                }
                set {
                    this._TimeZone = value;
                    this.OnPropertyChanged("TimeZone");
                }
            }
            
            /// <summary>
            /// There are no comments for Property AdminCredential in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _AdminCredential;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string AdminCredential {
                get {
                    return this._AdminCredential;
                }
                set {
                    this._AdminCredential = value;
                    this.OnPropertyChanged("AdminCredential");
                }
            }
            
            /// <summary>
            /// There are no comments for Property WindowsOperatingSystemProfile in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private WindowsOperatingSystemProfile _WindowsOperatingSystemProfile;
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private bool _WindowsOperatingSystemProfileInitialized;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public WindowsOperatingSystemProfile WindowsOperatingSystemProfile {
                get {
                    if ((this._WindowsOperatingSystemProfile == null)
                                && (_WindowsOperatingSystemProfileInitialized == false)) {
                        this._WindowsOperatingSystemProfile = new WindowsOperatingSystemProfile();
                        this._WindowsOperatingSystemProfileInitialized = true;
                    }
                    return this._WindowsOperatingSystemProfile;
                }
                set {
                    this._WindowsOperatingSystemProfile = value;
                    this._WindowsOperatingSystemProfileInitialized = true;
                    this.OnPropertyChanged("WindowsOperatingSystemProfile");
                }
            }
            
            /// <summary>
            /// There are no comments for Property LinuxOperatingSystemProfile in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private LinuxOperatingSystemProfile _LinuxOperatingSystemProfile;
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private bool _LinuxOperatingSystemProfileInitialized;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public LinuxOperatingSystemProfile LinuxOperatingSystemProfile {
                get {
                    if ((this._LinuxOperatingSystemProfile == null)
                                && (_LinuxOperatingSystemProfileInitialized == false)) {
                        this._LinuxOperatingSystemProfile = new LinuxOperatingSystemProfile();
                        this._LinuxOperatingSystemProfileInitialized = true;
                    }
                    return this._LinuxOperatingSystemProfile;
                }
                set {
                    this._LinuxOperatingSystemProfile = value;
                    this._LinuxOperatingSystemProfileInitialized = true;
                    this.OnPropertyChanged("LinuxOperatingSystemProfile");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for WindowsOperatingSystemProfile in the schema.
        /// </summary>
    
        public class WindowsOperatingSystemProfile : INotifyPropertyChanged {
            
            /// <summary>
            /// There are no comments for Property WorkgroupName in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _WorkgroupName;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string WorkgroupName {
                get {
                    return this._WorkgroupName;
                }
                set {
                    this._WorkgroupName = value;
                    this.OnPropertyChanged("WorkgroupName");
                }
            }
            
            /// <summary>
            /// There are no comments for Property DomainJoin in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private DomainJoin _DomainJoin;
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private bool _DomainJoinInitialized;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public DomainJoin DomainJoin {
                get {
                    if ((this._DomainJoin == null)
                                && (_DomainJoinInitialized == false)) {
                        this._DomainJoin = new DomainJoin();
                        this._DomainJoinInitialized = true;
                    }
                    return this._DomainJoin;
                }
                set {
                    this._DomainJoin = value;
                    this._DomainJoinInitialized = true;
                    this.OnPropertyChanged("DomainJoin");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for DomainJoin in the schema.
        /// </summary>
    
        public class DomainJoin : INotifyPropertyChanged {
            
            /// <summary>
            /// There are no comments for Property DomainToJoin in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _DomainToJoin;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string DomainToJoin {
                get {
                    return this._DomainToJoin;
                }
                set {
                    this._DomainToJoin = value;
                    this.OnPropertyChanged("DomainToJoin");
                }
            }
            
            /// <summary>
            /// There are no comments for Property DomainJoinCredentials in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _DomainJoinCredentials;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string DomainJoinCredentials {
                get {
                    return this._DomainJoinCredentials;
                }
                set {
                    this._DomainJoinCredentials = value;
                    this.OnPropertyChanged("DomainJoinCredentials");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for LinuxOperatingSystemProfile in the schema.
        /// </summary>
    
        public class LinuxOperatingSystemProfile : INotifyPropertyChanged {
            
            /// <summary>
            /// There are no comments for Property DNSDomainName in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _DNSDomainName;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string DNSDomainName {
                get {
                    return this._DNSDomainName;
                }
                set {
                    this._DNSDomainName = value;
                    this.OnPropertyChanged("DNSDomainName");
                }
            }
            
            /// <summary>
            /// There are no comments for Property SSHPublicKey in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _SSHPublicKey;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string SSHPublicKey {
                get {
                    return this._SSHPublicKey;
                }
                set {
                    this._SSHPublicKey = value;
                    this.OnPropertyChanged("SSHPublicKey");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for NetworkProfile in the schema.
        /// </summary>
    
        public class NetworkProfile : INotifyPropertyChanged {
            
            /// <summary>
            /// Create a new NetworkProfile object.
            /// </summary>
            /// <param name="networkAdapters">Initial value of NetworkAdapters.</param>
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public static NetworkProfile CreateNetworkProfile(ObservableCollection<NetworkAdapter> networkAdapters) {
                NetworkProfile networkProfile = new NetworkProfile();
                if ((networkAdapters == null)) {
                    throw new System.ArgumentNullException("networkAdapters");
                }
                networkProfile.NetworkAdapters = networkAdapters;
                return networkProfile;
            }
            
            /// <summary>
            /// There are no comments for Property NetworkAdapters in the schema.
            /// </summary>

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private ObservableCollection<NetworkAdapter> _NetworkAdapters = new ObservableCollection<NetworkAdapter>();

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public ObservableCollection<NetworkAdapter> NetworkAdapters {
                get {
                    return this._NetworkAdapters;
                }
                set {
                    this._NetworkAdapters = value;
                    this.OnPropertyChanged("NetworkAdapters");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for NetworkAdapter in the schema.
        /// </summary>
    
        public class NetworkAdapter : INotifyPropertyChanged {
            
            /// <summary>
            /// Create a new NetworkAdapter object.
            /// </summary>
            /// <param name="iPAddresses">Initial value of IPAddresses.</param>
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public static NetworkAdapter CreateNetworkAdapter(ObservableCollection<IPAddress> iPAddresses) {
                NetworkAdapter networkAdapter = new NetworkAdapter();
                if ((iPAddresses == null)) {
                    throw new System.ArgumentNullException("iPAddresses");
                }
                networkAdapter.IPAddresses = iPAddresses;
                return networkAdapter;
            }
            
            /// <summary>
            /// There are no comments for Property Name in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _Name;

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
            /// There are no comments for Property NetworkRef in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _NetworkRef;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string NetworkRef {
                get {
                    return this._NetworkRef;
                }
                set {
                    this._NetworkRef = value;
                    this.OnPropertyChanged("NetworkRef");
                }
            }
            
            /// <summary>
            /// There are no comments for Property IPAddresses in the schema.
            /// </summary>

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private ObservableCollection<IPAddress> _IPAddresses = new ObservableCollection<IPAddress>();

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public ObservableCollection<IPAddress> IPAddresses {
                get {
                    return this._IPAddresses;
                }
                set {
                    this._IPAddresses = value;
                    this.OnPropertyChanged("IPAddresses");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for IPAddress in the schema.
        /// </summary>
    
        public class IPAddress : INotifyPropertyChanged {
            
            /// <summary>
            /// Create a new IPAddress object.
            /// </summary>
            /// <param name="loadBalancerConfigurations">Initial value of LoadBalancerConfigurations.</param>
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public static IPAddress CreateIPAddress(ObservableCollection<LoadBalancerConfiguration> loadBalancerConfigurations) {
                IPAddress iPAddress = new IPAddress();
                if ((loadBalancerConfigurations == null)) {
                    throw new System.ArgumentNullException("loadBalancerConfigurations");
                }
                iPAddress.LoadBalancerConfigurations = loadBalancerConfigurations;
                return iPAddress;
            }
            
            /// <summary>
            /// There are no comments for Property AllocationMethod in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _AllocationMethod;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string AllocationMethod {
                get {
                    return this._AllocationMethod;
                }
                set {
                    this._AllocationMethod = value;
                    this.OnPropertyChanged("AllocationMethod");
                }
            }
            
            /// <summary>
            /// There are no comments for Property Type in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _Type;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string Type {
                get {
                    return this._Type;
                }
                set {
                    this._Type = value;
                    this.OnPropertyChanged("Type");
                }
            }
            
            /// <summary>
            /// There are no comments for Property ConfigurationName in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _ConfigurationName;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string ConfigurationName {
                get {
                    return this._ConfigurationName;
                }
                set {
                    this._ConfigurationName = value;
                    this.OnPropertyChanged("ConfigurationName");
                }
            }
            
            /// <summary>
            /// There are no comments for Property LoadBalancerConfigurations in the schema.
            /// </summary>

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private ObservableCollection<LoadBalancerConfiguration> _LoadBalancerConfigurations = new ObservableCollection<LoadBalancerConfiguration>();

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public ObservableCollection<LoadBalancerConfiguration> LoadBalancerConfigurations {
                get {
                    return this._LoadBalancerConfigurations;
                }
                set {
                    this._LoadBalancerConfigurations = value;
                    this.OnPropertyChanged("LoadBalancerConfigurations");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for LoadBalancerConfiguration in the schema.
        /// </summary>
    
        public class LoadBalancerConfiguration : INotifyPropertyChanged {
            
            /// <summary>
            /// There are no comments for Property ConfigurationName in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _ConfigurationName;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string ConfigurationName {
                get {
                    return this._ConfigurationName;
                }
                set {
                    this._ConfigurationName = value;
                    this.OnPropertyChanged("ConfigurationName");
                }
            }
            
            /// <summary>
            /// There are no comments for Property FrontEndNetwork in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _FrontEndNetwork;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string FrontEndNetwork {
                get {
                    return this._FrontEndNetwork;
                }
                set {
                    this._FrontEndNetwork = value;
                    this.OnPropertyChanged("FrontEndNetwork");
                }
            }
            
            /// <summary>
            /// There are no comments for Property PortConfig in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private PortConfiguration _PortConfig;
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private bool _PortConfigInitialized;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public PortConfiguration PortConfig {
                get {
                    if ((this._PortConfig == null)
                                && (_PortConfigInitialized == false)) {
                        this._PortConfig = new PortConfiguration();
                        this._PortConfigInitialized = true;
                    }
                    return this._PortConfig;
                }
                set {
                    this._PortConfig = value;
                    this._PortConfigInitialized = true;
                    this.OnPropertyChanged("PortConfig");
                }
            }
            
            /// <summary>
            /// There are no comments for Property Probe in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private Probe _Probe;
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private bool _ProbeInitialized;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public Probe Probe {
                get {
                    if ((this._Probe == null)
                                && (_ProbeInitialized == false)) {
                        this._Probe = new Probe();
                        this._ProbeInitialized = true;
                    }
                    return this._Probe;
                }
                set {
                    this._Probe = value;
                    this._ProbeInitialized = true;
                    this.OnPropertyChanged("Probe");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for PortConfiguration in the schema.
        /// </summary>
    
        public class PortConfiguration : INotifyPropertyChanged {
            
            /// <summary>
            /// There are no comments for Property Name in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _Name;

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
            /// There are no comments for Property Protocol in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _Protocol;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string Protocol {
                get {
                    return this._Protocol;
                }
                set {
                    this._Protocol = value;
                    this.OnPropertyChanged("Protocol");
                }
            }
            
            /// <summary>
            /// There are no comments for Property FrontEndPort in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _FrontEndPort;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string FrontEndPort {
                get {
                    return this._FrontEndPort;
                }
                set {
                    this._FrontEndPort = value;
                    this.OnPropertyChanged("FrontEndPort");
                }
            }
            
            /// <summary>
            /// There are no comments for Property BackEndPort in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _BackEndPort;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string BackEndPort {
                get {
                    return this._BackEndPort;
                }
                set {
                    this._BackEndPort = value;
                    this.OnPropertyChanged("BackEndPort");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for Probe in the schema.
        /// </summary>
    
        public class Probe : INotifyPropertyChanged {
            
            /// <summary>
            /// There are no comments for Property ProbeIntervalInSeconds in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _ProbeIntervalInSeconds;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string ProbeIntervalInSeconds {
                get {
                    return this._ProbeIntervalInSeconds;
                }
                set {
                    this._ProbeIntervalInSeconds = value;
                    this.OnPropertyChanged("ProbeIntervalInSeconds");
                }
            }
            
            /// <summary>
            /// There are no comments for Property Protocol in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _Protocol;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string Protocol {
                get {
                    return this._Protocol;
                }
                set {
                    this._Protocol = value;
                    this.OnPropertyChanged("Protocol");
                }
            }
            
            /// <summary>
            /// There are no comments for Property Port in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _Port;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string Port {
                get {
                    return this._Port;
                }
                set {
                    this._Port = value;
                    this.OnPropertyChanged("Port");
                }
            }
            
            /// <summary>
            /// There are no comments for Property MaxRetryCount in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _MaxRetryCount;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string MaxRetryCount {
                get {
                    return this._MaxRetryCount;
                }
                set {
                    this._MaxRetryCount = value;
                    this.OnPropertyChanged("MaxRetryCount");
                }
            }
            
            /// <summary>
            /// There are no comments for Property RequestPath in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _RequestPath;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string RequestPath {
                get {
                    return this._RequestPath;
                }
                set {
                    this._RequestPath = value;
                    this.OnPropertyChanged("RequestPath");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for ResourceConfiguration in the schema.
        /// </summary>
    
        public class ResourceConfiguration : INotifyPropertyChanged {
            
            /// <summary>
            /// There are no comments for Property Version in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _Version;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string Version {
                get {
                    return this._Version;
                }
                set {
                    this._Version = value;
                    this.OnPropertyChanged("Version");
                }
            }
            
            /// <summary>
            /// There are no comments for Property ParameterValues in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _ParameterValues;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string ParameterValues {
                get {
                    return this._ParameterValues;
                }
                set {
                    this._ParameterValues = value;
                    this.OnPropertyChanged("ParameterValues");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for substate in the schema.
        /// </summary>
    
        public class Substate : INotifyPropertyChanged {
            
            /// <summary>
            /// Create a new substate object.
            /// </summary>
            /// <param name="vMRoleMessages">Initial value of VMRoleMessages.</param>
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public static Substate CreateSubstate(ObservableCollection<VMRoleMessage> vMRoleMessages) {
                Substate substate = new Substate();
                if ((vMRoleMessages == null)) {
                    throw new System.ArgumentNullException("vMRoleMessages");
                }
                substate.VMRoleMessages = vMRoleMessages;
                return substate;
            }
            
            /// <summary>
            /// There are no comments for Property VMRoleMessages in the schema.
            /// </summary>

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private ObservableCollection<VMRoleMessage> _VMRoleMessages = new ObservableCollection<VMRoleMessage>();

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public ObservableCollection<VMRoleMessage> VMRoleMessages {
                get {
                    return this._VMRoleMessages;
                }
                set {
                    this._VMRoleMessages = value;
                    this.OnPropertyChanged("VMRoleMessages");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for VMRoleMessage in the schema.
        /// </summary>
    
        public class VMRoleMessage : INotifyPropertyChanged {
            
            /// <summary>
            /// There are no comments for Property VMId in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private System.Nullable<System.Guid> _VMId;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public System.Nullable<System.Guid> VMId {
                get {
                    return this._VMId;
                }
                set {
                    this._VMId = value;
                    this.OnPropertyChanged("VMId");
                }
            }
            
            /// <summary>
            /// There are no comments for Property MessageQualifier in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _MessageQualifier;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string MessageQualifier {
                get {
                    return this._MessageQualifier;
                }
                set {
                    this._MessageQualifier = value;
                    this.OnPropertyChanged("MessageQualifier");
                }
            }
            
            /// <summary>
            /// There are no comments for Property Message in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private string _Message;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public string Message {
                get {
                    return this._Message;
                }
                set {
                    this._Message = value;
                    this.OnPropertyChanged("Message");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
    
        /// <summary>
        /// There are no comments for InstanceView in the schema.
        /// </summary>
    
        public class InstanceView : INotifyPropertyChanged {
            
            /// <summary>
            /// Create a new InstanceView object.
            /// </summary>
            /// <param name="vIPs">Initial value of VIPs.</param>
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public static InstanceView CreateInstanceView(ObservableCollection<VMRoleVIP> vIPs) {
                InstanceView instanceView = new InstanceView();
                if ((vIPs == null)) {
                    throw new System.ArgumentNullException("vIPs");
                }
                instanceView.VIPs = vIPs;
                return instanceView;
            }
            
            /// <summary>
            /// There are no comments for Property VIPs in the schema.
            /// </summary>

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private ObservableCollection<VMRoleVIP> _VIPs = new ObservableCollection<VMRoleVIP>();

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public ObservableCollection<VMRoleVIP> VIPs {
                get {
                    return this._VIPs;
                }
                set {
                    this._VIPs = value;
                    this.OnPropertyChanged("VIPs");
                }
            }
            
            /// <summary>
            /// There are no comments for Property InstanceCount in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private System.Nullable<long> _InstanceCount;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public System.Nullable<long> InstanceCount {
                get {
                    return this._InstanceCount;
                }
                set {
                    this._InstanceCount = value;
                    this.OnPropertyChanged("InstanceCount");
                }
            }
            
            /// <summary>
            /// There are no comments for Property ResolvedResourceDefinition in the schema.
            /// </summary>
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private VMRoleResourceDefinition _ResolvedResourceDefinition;
            
            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private bool _ResolvedResourceDefinitionInitialized;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public VMRoleResourceDefinition ResolvedResourceDefinition {
                get {
                    if ((this._ResolvedResourceDefinition == null)
                                && (_ResolvedResourceDefinitionInitialized == false)) {
                        this._ResolvedResourceDefinition = new VMRoleResourceDefinition();
                        this._ResolvedResourceDefinitionInitialized = true;
                    }
                    return this._ResolvedResourceDefinition;
                }
                set {
                    this._ResolvedResourceDefinition = value;
                    this._ResolvedResourceDefinitionInitialized = true;
                    this.OnPropertyChanged("ResolvedResourceDefinition");
                }
            }

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public event PropertyChangedEventHandler PropertyChanged;

            [GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            protected virtual void OnPropertyChanged(string property) {
                if ((this.PropertyChanged != null)) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
}
