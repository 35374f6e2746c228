/*
 * Provides a typed OData client context for the Admin container of the SPF schema. The constructor
 * binds the context to a service root using protocol V3 and plugs in a schema kept as an embedded
 * EDMX string. Each query property lazily builds and caches a DataServiceQuery for one entity set,
 * and each AddTo method queues a new entity for insertion into that set. The nested model class
 * joins two string constants into one EDMX document, parses it once when the type is first
 * touched, and hands that same IEdmModel to every caller through GetInstance. Entity-set names are
 * literal strings that must match the EntitySet names in the embedded container, so renaming a set
 * means changing the property, its AddTo method and the schema together.
 */
namespace SelbeLix.WAP.SpfClient.SpfAdmin
{
    /// <summary>
    /// There are no comments for Admin in the schema.
    /// </summary>
    public class Admin : global::System.Data.Services.Client.DataServiceContext
    {
        /// <summary>
        /// Initialize a new Admin object.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public Admin(global::System.Uri serviceRoot) : 
                base(serviceRoot, global::System.Data.Services.Common.DataServiceProtocolVersion.V3)
        {
            // This assigns a delegate, not a model, so the schema is parsed only when the client
            // format first asks for it. Because GeneratedEdmModel caches its result, every Admin
            // instance shares one parsed IEdmModel. The format takes its view of the service's
            // types, sets and keys from this embedded schema rather than from the service. If the
            // two drift apart, the client still trusts this local copy.
            this.Format.LoadServiceModel = GeneratedEdmModel.GetInstance;
        }
        #region Query Properties
        /// <summary>
        /// This is the backing cache for Tenants. It stays null until the property is first read,
        /// then holds one query rooted at the Tenants set for the lifetime of this context. The
        /// same field-plus-property pattern repeats for every entity set below.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<Tenant> _Tenants;
        /// <summary>
        /// There are no comments for Tenants in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<Tenant> Tenants
        {
            get
            {
                // CreateQuery only builds a query object addressing serviceRoot/Tenants and sends
                // no request, so creating it on first read is cheap, and later reads get the same
                // instance back. Adding LINQ operators to it, such as a Where on Name, produces a
                // new query and leaves this cached root untouched, so filters never leak between
                // callers.
                if ((this._Tenants == null))
                {
                    this._Tenants = base.CreateQuery<Tenant>("Tenants");
                }
                // The cache holds the query, not its results. Each enumeration of the returned
                // query sends a fresh request to the service.
                return this._Tenants;
            }
        }
        /// <summary>
        /// Role entities are keyed by a single Guid ID. In the schema a tenant reaches them through
        /// the many-to-many Tenant.Roles navigation, which the TenantUserRolesRelationship
        /// association set maps onto the Tenants and Roles sets.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<Role> _Roles;
        /// <summary>
        /// There are no comments for Roles in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<Role> Roles
        {
            get
            {
                if ((this._Roles == null))
                {
                    this._Roles = base.CreateQuery<Role>("Roles");
                }
                return this._Roles;
            }
        }
        /// <summary>
        /// Stamp is keyed by ID and links many-to-many to both Servers and Tenants.
        /// NameOfServerToCreateAndAssociateToStamp and
        /// ServerTypeOfServerToCreateAndAssociateToStamp are plain string properties on the stamp
        /// itself, not navigations.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<Stamp> _Stamps;
        /// <summary>
        /// There are no comments for Stamps in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<Stamp> Stamps
        {
            get
            {
                if ((this._Stamps == null))
                {
                    this._Stamps = base.CreateQuery<Stamp>("Stamps");
                }
                return this._Stamps;
            }
        }
        /// <summary>
        /// TrustedIssuer has no navigation property. Its TenantID is a plain nullable Guid, so an
        /// issuer is tied to a tenant by value rather than through a link the context tracks.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<TrustedIssuer> _TrustedIssuers;
        /// <summary>
        /// There are no comments for TrustedIssuers in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<TrustedIssuer> TrustedIssuers
        {
            get
            {
                if ((this._TrustedIssuers == null))
                {
                    this._TrustedIssuers = base.CreateQuery<TrustedIssuer>("TrustedIssuers");
                }
                return this._TrustedIssuers;
            }
        }
        /// <summary>
        /// Server is keyed by ID and carries a ServerType string. Its Stamps navigation is the
        /// other end of Stamp.Servers, and its SpfSettings navigation points into the
        /// singular-named SpfSetting set.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<Server> _Servers;
        /// <summary>
        /// There are no comments for Servers in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<Server> Servers
        {
            get
            {
                if ((this._Servers == null))
                {
                    this._Servers = base.CreateQuery<Server>("Servers");
                }
                return this._Servers;
            }
        }
        /// <summary>
        /// The set name GalleryItems differs from its entity type VMRoleGalleryItem. The string
        /// given to CreateQuery and AddObject is the set name from the container, not the type
        /// name. The key has three parts, Name, Publisher and Version, so two items with the same
        /// Name and Publisher but versions 1.0 and 1.1 are distinct entities.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<VMRoleGalleryItem> _GalleryItems;
        /// <summary>
        /// There are no comments for GalleryItems in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<VMRoleGalleryItem> GalleryItems
        {
            get
            {
                if ((this._GalleryItems == null))
                {
                    // The literal must stay GalleryItems even though every other member here names
                    // the type VMRoleGalleryItem.
                    this._GalleryItems = base.CreateQuery<VMRoleGalleryItem>("GalleryItems");
                }
                return this._GalleryItems;
            }
        }
        /// <summary>
        /// A VMRole's key is the pair ID and StampId, so a role is addressed with both values. The
        /// same ID under two different stamps identifies two different entities. Substate,
        /// InstanceView and Owner are complex values stored inline in the entity, not separate
        /// sets.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<VMRole> _VMRoles;
        /// <summary>
        /// There are no comments for VMRoles in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<VMRole> VMRoles
        {
            get
            {
                if ((this._VMRoles == null))
                {
                    this._VMRoles = base.CreateQuery<VMRole>("VMRoles");
                }
                return this._VMRoles;
            }
        }
        /// <summary>
        /// VM also uses the composite key ID plus StampId. A VM is reached from its role through
        /// the VMRole.VMs navigation, which VMRoleToVMRelationship maps onto the VMRoles and VMs
        /// sets.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<VM> _VMs;
        /// <summary>
        /// There are no comments for VMs in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<VM> VMs
        {
            get
            {
                if ((this._VMs == null))
                {
                    this._VMs = base.CreateQuery<VM>("VMs");
                }
                return this._VMs;
            }
        }
        /// <summary>
        /// EventRegistration is keyed by the string pair Action and Resource, and both are
        /// non-nullable. For example, one Resource with two Actions gives two registrations, while
        /// repeating the same pair addresses the same entity.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<EventRegistration> _EventRegistrations;
        /// <summary>
        /// There are no comments for EventRegistrations in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<EventRegistration> EventRegistrations
        {
            get
            {
                if ((this._EventRegistrations == null))
                {
                    this._EventRegistrations = base.CreateQuery<EventRegistration>("EventRegistrations");
                }
                return this._EventRegistrations;
            }
        }
        /// <summary>
        /// CloudService is keyed by ID plus StampId. Its Resources navigation targets the VMRoles
        /// set through CloudServiceToVMRoleRelationship, so a cloud service's resources are VMRole
        /// entities.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<CloudService> _CloudServices;
        /// <summary>
        /// There are no comments for CloudServices in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<CloudService> CloudServices
        {
            get
            {
                if ((this._CloudServices == null))
                {
                    this._CloudServices = base.CreateQuery<CloudService>("CloudServices");
                }
                return this._CloudServices;
            }
        }
        /// <summary>
        /// Unlike the other sets, this one has a singular name. Both this literal and the EntitySet
        /// in the schema read SpfSetting, while Server's navigation to it is SpfSettings. If only
        /// one side's spelling changes, requests will name a set that is absent from the embedded
        /// container.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<SpfSetting> _SpfSetting;
        /// <summary>
        /// There are no comments for SpfSetting in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<SpfSetting> SpfSetting
        {
            get
            {
                if ((this._SpfSetting == null))
                {
                    // The argument is the set name SpfSetting, which here happens to equal the
                    // entity type name.
                    this._SpfSetting = base.CreateQuery<SpfSetting>("SpfSetting");
                }
                return this._SpfSetting;
            }
        }
        #endregion
        #region AddTo Methods
        /// <summary>
        /// There are no comments for Tenants in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTenants(Tenant tenant)
        {
            // This only marks the tenant as Added in the context's change tracker, and the insert
            // goes out with a later SaveChanges on the base context. The set name must match
            // Tenants in the container. The context refuses to add an instance it is already
            // tracking.
            base.AddObject("Tenants", tenant);
        }
        /// <summary>
        /// There are no comments for Roles in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToRoles(Role role)
        {
            // Adding a role to the set does not relate it to any tenant. A Tenant_Roles
            // relationship is a separate link that the context tracks apart from the entity
            // itself.
            base.AddObject("Roles", role);
        }
        /// <summary>
        /// There are no comments for Stamps in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToStamps(Stamp stamp)
        {
            // A stamp added here has no servers or tenants attached. Those many-to-many relations
            // are tracked as links, not as properties of the queued entity.
            base.AddObject("Stamps", stamp);
        }
        /// <summary>
        /// There are no comments for TrustedIssuers in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToTrustedIssuers(TrustedIssuer trustedIssuer)
        {
            // The issuer's TenantID travels as an ordinary property in the insert, because
            // TrustedIssuer has no navigation to Tenant.
            base.AddObject("TrustedIssuers", trustedIssuer);
        }
        /// <summary>
        /// There are no comments for Servers in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToServers(Server server)
        {
            // The queued server's SpfSettings and Stamps relations are not part of this insert.
            // Only its Name, ID and ServerType properties belong to the entity body.
            base.AddObject("Servers", server);
        }
        /// <summary>
        /// There are no comments for GalleryItems in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToGalleryItems(VMRoleGalleryItem vMRoleGalleryItem)
        {
            // GalleryPackage and Icon are Edm.Stream properties in the schema, so they are not
            // serialized in the entity body this queues. All three key parts, Name, Publisher and
            // Version, are non-nullable and must be set.
            base.AddObject("GalleryItems", vMRoleGalleryItem);
        }
        /// <summary>
        /// There are no comments for VMRoles in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMRoles(VMRole vMRole)
        {
            // Both ID and StampId form the key and are non-nullable Guids, so both must carry
            // values before the insert is sent.
            base.AddObject("VMRoles", vMRole);
        }
        /// <summary>
        /// There are no comments for VMs in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToVMs(VM vM)
        {
            // The VM joins the VMs set only. It becomes associated with a VMRole only through a
            // separate VMRole_VMs link.
            base.AddObject("VMs", vM);
        }
        /// <summary>
        /// There are no comments for EventRegistrations in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToEventRegistrations(EventRegistration eventRegistration)
        {
            // Action and Resource together form the key, so queuing two registrations with the
            // same pair targets one entity on the service.
            base.AddObject("EventRegistrations", eventRegistration);
        }
        /// <summary>
        /// There are no comments for CloudServices in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToCloudServices(CloudService cloudService)
        {
            // The cloud service's key is ID plus StampId. Its Resources relation to VMRoles is not
            // set by this call.
            base.AddObject("CloudServices", cloudService);
        }
        /// <summary>
        /// There are no comments for SpfSetting in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        public void AddToSpfSetting(SpfSetting spfSetting)
        {
            // The set name is singular here to match the container entry SpfSetting. ServerID is a
            // non-nullable Guid on the setting itself.
            base.AddObject("SpfSetting", spfSetting);
        }
        #endregion
        /// <summary>
        /// Represents the model for the current client assembly, including support for creating new entity types.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
        private abstract class GeneratedEdmModel
        {
            /// <summary>
            /// GeneratedEdmModel is abstract and has only static members, so it is never
            /// instantiated and acts as a holder for the schema text and its parsed form.
            /// ModelPart0 holds the first half of the EDMX: the SPF namespace with entity types,
            /// complex types and the first associations. It breaks off mid-attribute inside
            /// Tenant_Roles, so it is not well-formed XML on its own.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private const string ModelPart0 = "<edmx:Edmx xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\" V" +
"ersion=\"1.0\"><edmx:DataServices xmlns:m=\"http://schemas.microsoft.com/ado/2007" +
"/08/dataservices/metadata\" m:DataServiceVersion=\"3.0\" m:MaxDataServiceVersion=" +
"\"3.0\"><Schema xmlns=\"http://schemas.microsoft.com/ado/2009/11/edm\" Namespace=" +
"\"SPF\"><EntityType" +
" Name=\"Stamp\"><Key><PropertyRef Name=\"ID\" /></Key><Property Name=\"Name\" Type=\"" +
"Edm.String\" /><Property Name=\"ID\" Type=\"Edm.Guid\" Nullable=\"false\" /><Property" +
" Name=\"DataCenterName\" Type=\"Edm.String\" /><Property Name=\"NameOfServerToCreat" +
"eAndAssociateToStamp\" Type=\"Edm.String\" /><Property Name=\"ServerTypeOfServerToC" +
"reateAndAssociateToStamp\" Type=\"Edm.String\" /><NavigationProperty Name=\"Servers" +
"\" Relationship=\"SPF.Stamp_Servers_Server_Stamps\" ToRole=\"Server_Stamps\" FromRole" +
"=\"Stamp_Servers\" /><NavigationProperty Name=\"Tenants\" Relationship=\"SPF.Stamp_T" +
"enants\" ToRole=\"Tenants\" FromRole=\"Stamp\" /></EntityType><EntityType Name=\"VMR" +
"oleGalleryItem\"><Key><PropertyRef Name=\"Name\" /><PropertyRef Name=\"Publisher\" />" +
"<PropertyRef Name=\"Version\" /></Key><Property Name=\"Description\" Type=\"Edm.Strin" +
"g\" /><Property Name=\"GalleryPackage\" Type=\"Edm.Stream\" Nullable=\"false\" /><Prope" +
"rty Name=\"Icon\" Type=\"Edm.Stream\" Nullable=\"false\" /><Property Name=\"IconUrl\" Ty" +
"pe=\"Edm.String\" /><Property Name=\"OriginalImportDate\" Type=\"Edm.DateTime\" /><Pro" +
"perty Name=\"LastContentRevisionDate\" Type=\"Edm.DateTime\" /><Property Name=\"Conten" +
"tRevisionsCount\" Type=\"Edm.Int32\" /><Property Name=\"Label\" Type=\"Edm.String\" /><P" +
"roperty Name=\"Name\" Type=\"Edm.String\" Nullable=\"false\" /><Property Name=\"Publishe" +
"r\" Type=\"Edm.String\" Nullable=\"false\" /><Property Name=\"PublishDate\" Type=\"Edm.D" +
"ateTime\" /><Property Name=\"PublisherLabel\" Type=\"Edm.String\" /><Property Name=\"Pu" +
"blishingStatus\" Type=\"Edm.String\" /><Property Name=\"Version\" Type=\"Edm.String\" " +
"Nullable=\"false\" /><Property Name=\"ViewDefinitionVersion\" Type=\"Edm.String\" /></Ent" +
"ityType><EntityType Name=\"VM\"><Key><PropertyRef Name=\"ID\" /><PropertyRef Name=\"St" +
"ampId\" /></Key><Property Name=\"Name\" Type=\"Edm.String\" /><Property Name=\"ID\" Type" +
"=\"Edm.Guid\" Nullable=\"false\" /><Property Name=\"ComputerName\" Type=\"Edm.String\" /><" +
"Property Name=\"StampId\" Type=\"Edm.Guid\" Nullable=\"false\" /><Property Name=\"Cloud" +
"Id\" Type=\"Edm.Guid\" /><Property Name=\"Status\" Type=\"Edm.String\" /><Property Name" +
"=\"StatusString\" Type=\"Edm.String\" /><Property Name=\"Owner\" Type=\"SPF.UserAndRol" +
"e\" /><Property Name=\"GrantedToList\" Type=\"Collection(SPF.UserAndRole)\" Nullable=\"" +
"false\" /><Property Name=\"CloudVMRoleName\" Type=\"Edm.String\" /></EntityType><Entit" +
"yType Name=\"Tenant\"><Key><PropertyRef Name=\"ID\" /></Key><Property Name=\"Name\" Ty" +
"pe=\"Edm.String\" /><Property Name=\"ID\" Type=\"Edm.Guid\" Nullable=\"false\" /><Pro" +
"perty Name=\"SubscriptionID\" Type=\"Edm.Guid\" /><Property Name=\"IssuerName\" Ty" +
"pe=\"Edm.String\" /><Property Name=\"AuthenticationKey\" Type=\"Edm.String\" /><NavigationProperty Name=\"Roles\" Relationship=\"SPF.Tenant_Roles\" ToRole=\"Roles\" FromRole" +
"=\"Tenant\" /><NavigationProperty Name=\"Stamps\" Relationship=\"SPF.Tenant_Stamps\" " +
"ToRole=\"Stamps\" FromRole=\"Tenant\" /></EntityType><EntityType Name=\"Role\"><Key><Pr" +
"opertyRef Name=\"ID\" /></Key><Property Name=\"Name\" Type=\"Edm.String\" /><Property Na" +
"me=\"ID\" Type=\"Edm.Guid\" Nullable=\"false\" /></EntityType><EntityType Name=\"TrustedI" +
"ssuer\"><Key><PropertyRef Name=\"ID\" /></Key><Property Name=\"Name\" Type=\"Edm.Strin" +
"g\" /><Property Name=\"ID\" Type=\"Edm.Guid\" Nullable=\"false\" /><Property Name=\"Ten" +
"antID\" Type=\"Edm.Guid\" /><Property Name=\"AuthenticationKey\" Type=\"Edm.String\" /><" +
"/EntityType><EntityType Name=\"Server\"><Key><PropertyRef Name=\"ID\" /></Key><Propert" +
"y Name=\"Name\" Type=\"Edm.String\" /><Property Name=\"ID\" Type=\"Edm.Guid\" Nullable=\"f" +
"alse\" /><Property Name=\"ServerType\" Type=\"Edm.String\" /><NavigationProperty" +
" Name=\"Stamps\" Relationship=\"SPF.Stamp_Servers_Server_Stamps\" ToRole=\"Stamp_Serv" +
"ers\" FromRole=\"Server_Stamps\" /><NavigationProperty Name=\"SpfSettings\" Relations" +
"hip=\"SPF.Server_SpfSettings\" ToRole=\"SpfSettings\" FromRole=\"Server\" /></EntityType" +
"><EntityType Name=\"VMRole\"><Key><PropertyRef Name=\"ID\" /><PropertyRef Name=\"StampId" +
"\" /></Key><Property Name=\"Name\" Type=\"Edm.String\" /><Property Name=\"ID\" Type=\"Ed" +
"m.Guid\" Nullable=\"false\" /><Property Name=\"Label\" Type=\"Edm.String\" /><Property N" +
"ame=\"ProvisioningState\" Type=\"Edm.String\" /><Property Name=\"StampId\" Type=\"Edm.Gu" +
"id\" Nullable=\"false\" /><Property Name=\"CloudId\" Type=\"Edm.Guid\" /><Property Name=" +
"\"CloudName\" Type=\"Edm.String\" /><Property Name=\"CloudServiceId\" Type=\"Edm.Guid\" />" +
"<Property Name=\"Substate\" Type=\"SPF.Substate\" /><Property Name=\"InstanceView\" Typ" +
"e=\"SPF.InstanceView\" /><Property Name=\"Owner\" Type=\"SPF.UserAndRole\" /><Property Na" +
"me=\"GrantedToList\" Type=\"Collection(SPF.UserAndRole)\" Nullable=\"false\" /><Navigatio" +
"nProperty Name=\"VMs\" Relationship=\"SPF.VMRole_VMs\" ToRole=\"VMs\" FromRole=\"VMRole\"" +
" /></EntityType><ComplexType Name=\"Substate\"><Property Name=\"VMRoleMessages\" Type=\"" +
"Collection(SPF.VMRoleMessage)\" Nullable=\"false\" /></ComplexType><ComplexType Name=\"" +
"VMRoleMessage\"><Property Name=\"VMId\" Type=\"Edm.Guid\" /><Property Name=\"MessageQualifi" +
"er\" Type=\"Edm.String\" /><Property Name=\"Message\" Type=\"Edm.String\" /></ComplexType" +
"><ComplexType Name=\"InstanceView\"><Property Name=\"InstanceCount\" Type=\"Edm.Int64\" />" +
"<Property Name=\"VIPs\" Type=\"Collection(SPF.VMRoleVIP)\" Nullable=\"false\" /></ComplexT" +
"ype><ComplexType Name=\"VMRoleVIP\"><Property Name=\"NetworkAdapterName\" Type=\"Edm.Str" +
"ing\" /><Property Name=\"LoadbalancerConfigurationName\" Type=\"Edm.String\" /><Property" +
" Name=\"VIP\" Type=\"Edm.String\" /></ComplexType><ComplexType Name=\"UserAndRole\"><Prope" +
"rty Name=\"UserName\" Type=\"Edm.String\" /><Property Name=\"RoleName\" Type=\"Edm.Strin" +
"g\" /><Property Name=\"RoleID\" Type=\"Edm.Guid\" /></ComplexType><EntityType Name=\"Even" +
"tRegistration\"><Key><PropertyRef Name=\"Action\" /><PropertyRef Name=\"Resource\" /></Ke" +
"y><Property Name=\"Resource\" Type=\"Edm.String\" Nullable=\"false\" /><Property Name=\"Ac" +
"tion\" Type=\"Edm.String\" Nullable=\"false\" /><Property Name=\"RunbookName\" Type=\"Edm." +
"String\" /><Property Name=\"Enabled\" Type=\"Edm.Boolean\" /><Property Name=\"ResourceDi" +
"splayName\" Type=\"Edm.String\" /><Property Name=\"ActionDisplayName\" Type=\"Edm.String" +
"\" /></EntityType><EntityType Name=\"CloudService\"><Key><PropertyRef Name=\"ID\" /><Prope" +
"rtyRef Name=\"StampId\" /></Key><Property Name=\"Name\" Type=\"Edm.String\" /><Property Na" +
"me=\"StampId\" Type=\"Edm.Guid\" Nullable=\"false\" /><Property Name=\"ID\" Type=\"Edm.Guid\"" +
" Nullable=\"false\" /><Property Name=\"Label\" Type=\"Edm.String\" /><Property Name=\"Prov" +
"isioningState\" Type=\"Edm.String\" /><Property Name=\"Owner\" Type=\"SPF.UserAndRole\" /" +
"><Property Name=\"GrantedToList\" Type=\"Collection(SPF.UserAndRole)\" Nullable=\"false\" " +
"/><NavigationProperty Name=\"Resources\" Relationship=\"SPF.CloudService_Resources\" To" +
"Role=\"Resources\" FromRole=\"CloudService\" /></EntityType><EntityType Name=\"SpfSetting" +
"\"><Key><PropertyRef Name=\"ID\" /></Key><Property Name=\"Name\" Type=\"Edm.String\" /><Pro" +
"perty Name=\"ID\" Type=\"Edm.Guid\" Nullable=\"false\" /><Property Name=\"ServerID\" Type=" +
"\"Edm.Guid\" Nullable=\"false\" /><Property Name=\"Value\" Type=\"Edm.String\" /><Property " +
"Name=\"SettingType\" Type=\"Edm.String\" /></EntityType><Association Name=\"Stamp_Server" +
"s_Server_Stamps\"><End Type=\"SPF.Server\" Role=\"Server_Stamps\" Multiplicity=\"*\" /><En" +
"d Type=\"SPF.Stamp\" Role=\"Stamp_Servers\" Multiplicity=\"*\" /></Association><Associati" +
"on Name=\"Stamp_Tenants\"><End Type=\"SPF.Tenant\" Role=\"Tenants\" Multiplicity=\"*\" /><En" +
"d Type=\"SPF.Stamp\" Role=\"Stamp\" Multiplicity=\"*\" /></Association><Association Name=" +
"\"Tenant_Roles\"><End Type";
            /// <summary>
            /// ModelPart1 completes the Tenant_Roles association where ModelPart0 stopped, then
            /// declares the remaining many-to-many associations and the Admin entity container. The
            /// container's EntitySet names are the literals used by the query properties and AddTo
            /// methods above. It also declares bindable function imports over gallery items, stamps
            /// and VMs, and association sets that tie each association to concrete sets.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private const string ModelPart1 = "=\"SPF.Tenant\" Role=\"Tenant\" Multiplicity=\"*\" /><End Type=\"SPF.Role\" Role=\"Rol" +
"es\" Multiplicity=\"*\" /></Association><Association Name=\"Tenant_Stamps\"><End Type=\"" +
"SPF.Tenant\" Role=\"Tenant\" Multiplicity=\"*\" /><End Type=\"SPF.Stamp\" Role=\"Stamps\" M" +
"ultiplicity=\"*\" /></Association><Association Name=\"Server_SpfSettings\"><End Type=\"S" +
"PF.Server\" Role=\"Server\" Multiplicity=\"*\" /><End Type=\"SPF.SpfSetting\" Role=\"SpfSe" +
"ttings\" Multiplicity=\"*\" /></Association><Association Name=\"VMRole_VMs\"><End Type=\"S" +
"PF.VMRole\" Role=\"VMRole\" Multiplicity=\"*\" /><End Type=\"SPF.VM\" Role=\"VMs\" Multiplici" +
"ty=\"*\" /></Association><Association Name=\"CloudService_Resources\"><End Type=\"SPF.VMR" +
"ole\" Role=\"Resources\" Multiplicity=\"*\" /><End Type=\"SPF.CloudService\" Role=\"CloudSe" +
"rvice\" Multiplicity=\"*\" /></Association></Schema><Schema xmlns=\"http://schemas.microso" +
"ft.com/ado/2009/11/edm\" Namespace=\"Admin\"><EntityContainer Name=\"Admin\" m:IsDefaultE" +
"ntityContainer=\"true\"><EntitySet Name=\"Tenants\" EntityType=\"SPF.Tenant\" /><EntitySet" +
" Name=\"Roles\" EntityType=\"SPF.Role\" /><EntitySet Name=\"Stamps\" EntityType=\"SPF.Stamp\"" +
" /><EntitySet Name=\"TrustedIssuers\" EntityType=\"SPF.TrustedIssuer\" /><EntitySet Name=" +
"\"Servers\" EntityType=\"SPF.Server\" /><EntitySet Name=\"GalleryItems\" EntityType=\"SPF." +
"VMRoleGalleryItem\" /><EntitySet Name=\"VMRoles\" EntityType=\"SPF.VMRole\" /><EntitySet N" +
"ame=\"VMs\" EntityType=\"SPF.VM\" /><EntitySet Name=\"EventRegistrations\" EntityType=\"SPF" +
".EventRegistration\" /><EntitySet Name=\"CloudServices\" EntityType=\"SPF.CloudService\" /" +
"><EntitySet Name=\"SpfSetting\" EntityType=\"SPF.SpfSetting\" /><FunctionImport Name=\"Get" +
"GalleryItems\" ReturnType=\"Collection(SPF.VMRoleGalleryItem)\" IsBindable=\"true\" Entity" +
"Set=\"GalleryItems\" m:IsAlwaysBindable=\"true\"><Parameter Name=\"Stamp\" Type=\"SPF.Stamp" +
"\" /></FunctionImport><FunctionImport Name=\"Publish\" ReturnType=\"SPF.VMRoleGalleryIte" +
"m\" IsBindable=\"true\" EntitySet=\"GalleryItems\" m:IsAlwaysBindable=\"true\"><Parameter N" +
"ame=\"VMRoleGalleryItem\" Type=\"SPF.VMRoleGalleryItem\" /></FunctionImport><FunctionImpo" +
"rt Name=\"Unpublish\" ReturnType=\"SPF.VMRoleGalleryItem\" IsBindable=\"true\" EntitySet=" +
"\"GalleryItems\" m:IsAlwaysBindable=\"true\"><Parameter Name=\"VMRoleGalleryItem\" Type=\"" +
"SPF.VMRoleGalleryItem\" /></FunctionImport><FunctionImport Name=\"GetStamps\" ReturnType" +
"=\"Collection(SPF.Stamp)\" IsBindable=\"true\" EntitySet=\"Stamps\" m:IsAlwaysBindable=\"true" +
"\"><Parameter Name=\"VMRoleGalleryItem\" Type=\"SPF.VMRoleGalleryItem\" /></FunctionImport" +
"><FunctionImport Name=\"Start\" IsBindable=\"true\" m:IsAlwaysBindable=\"true\"><Parameter " +
"Name=\"VM\" Type=\"SPF.VM\" /></FunctionImport><FunctionImport Name=\"Stop\" IsBindable=\"t" +
"rue\" m:IsAlwaysBindable=\"true\"><Parameter Name=\"VM\" Type=\"SPF.VM\" /></FunctionImport" +
"><FunctionImport Name=\"Shutdown\" IsBindable=\"true\" m:IsAlwaysBindable=\"true\"><Paramete" +
"r Name=\"VM\" Type=\"SPF.VM\" /></FunctionImport><FunctionImport Name=\"Pause\" IsBindable" +
"=\"true\" m:IsAlwaysBindable=\"true\"><Parameter Name=\"VM\" Type=\"SPF.VM\" /></FunctionImp" +
"ort><FunctionImport Name=\"Resume\" IsBindable=\"true\" m:IsAlwaysBindable=\"true\"><Paramet" +
"er Name=\"VM\" Type=\"SPF.VM\" /></FunctionImport><FunctionImport Name=\"Restart\" IsBindab" +
"le=\"true\" m:IsAlwaysBindable=\"true\"><Parameter Name=\"VM\" Type=\"SPF.VM\" /></FunctionI" +
"mport><AssociationSet Name=\"TenantUserRolesRelationship\" Association=\"SPF.Tenant_Roles" +
"\"><End Role=\"Tenant\" EntitySet=\"Tenants\" /><End Role=\"Roles\" EntitySet=\"Roles\" /></A" +
"ssociationSet><AssociationSet Name=\"TenantsStampsRelationship\" Association=\"SPF.Tenant" +
"_Stamps\"><End Role=\"Tenant\" EntitySet=\"Tenants\" /><End Role=\"Stamps\" EntitySet=\"St" +
"amps\" /></AssociationSet><AssociationSet Name=\"StampsServersRelationship\" Association=" +
"\"SPF.Stamp_Servers_Server_Stamps\"><End Role=\"Stamp_Servers\" EntitySet=\"Stamps\" /><En" +
"d Role=\"Server_Stamps\" EntitySet=\"Servers\" /></AssociationSet><AssociationSet Name=\"S" +
"tampsTenantsRelationship\" Association=\"SPF.Stamp_Tenants\"><End Role=\"Stamp\" EntitySet" +
"=\"Stamps\" /><End Role=\"Tenants\" EntitySet=\"Tenants\" /></AssociationSet><AssociationS" +
"et Name=\"ServersSpfSettingsRelationship\" Association=\"SPF.Server_SpfSettings\"><End Rol" +
"e=\"Server\" EntitySet=\"Servers\" /><End Role=\"SpfSettings\" EntitySet=\"SpfSetting\" /></" +
"AssociationSet><AssociationSet Name=\"VMRoleToVMRelationship\" Association=\"SPF.VMRole_V" +
"Ms\"><End Role=\"VMRole\" EntitySet=\"VMRoles\" /><End Role=\"VMs\" EntitySet=\"VMs\" /></Ass" +
"ociationSet><AssociationSet Name=\"CloudServiceToVMRoleRelationship\" Association=\"SPF.C" +
"loudService_Resources\"><End Role=\"CloudService\" EntitySet=\"CloudServices\" /><End Rol" +
"e=\"Resources\" EntitySet=\"VMRoles\" /></AssociationSet></EntityContainer></Schema>" +
"</edmx:DataServices></edmx:Edmx>";
            /// <summary>
            /// The pieces are joined as ModelPart0 then ModelPart1. Reversed, the text would start
            /// mid-attribute and the parse would fail.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private static string GetConcatenatedEdmxString()
            {
                // The result is one complete EDMX document holding both the SPF types and the
                // Admin container.
                return string.Concat(ModelPart0, ModelPart1);
            }
            /// <summary>
            /// This static initializer runs LoadModelFromString once, before the class is first
            /// used, so the parse cost is paid once and the model is shared by every Admin context.
            /// It can read ModelPart0 and ModelPart1 safely because they are constants, not fields
            /// that are initialized in order. If parsing throws, the runtime wraps the error in a
            /// TypeInitializationException, and every later GetInstance call fails the same way.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private static global::Microsoft.Data.Edm.IEdmModel ParsedModel = LoadModelFromString();
            /// <summary>
            /// This matches the parameterless delegate shape the constructor assigns to
            /// LoadServiceModel. It returns the same model reference on every call.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            public static global::Microsoft.Data.Edm.IEdmModel GetInstance()
            {
                return ParsedModel;
            }
            /// <summary>
            /// This turns the joined EDMX text into an IEdmModel with EdmxReader.Parse, which reads
            /// the whole document before returning.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private static global::Microsoft.Data.Edm.IEdmModel LoadModelFromString()
            {
                // The reader is created over the full concatenated string, so both parts must
                // already be joined at this point.
                global::System.Xml.XmlReader reader = CreateXmlReader(GetConcatenatedEdmxString());
                // The finally block disposes the reader whether Parse returns normally or throws
                // on a malformed schema. Any exception then propagates to the static initializer
                // of ParsedModel.
                try
                {
                    // Entity types, complex types, associations and the container all come from
                    // this single parse. No other source of metadata is consulted.
                    return global::Microsoft.Data.Edm.Csdl.EdmxReader.Parse(reader);
                }
                finally
                {
                    ((global::System.IDisposable)(reader)).Dispose();
                }
            }
            /// <summary>
            /// This wraps the schema string in a StringReader and builds an XmlReader with default
            /// settings, so the parse depends only on the two constants.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Services.Design", "1.0.0")]
            private static global::System.Xml.XmlReader CreateXmlReader(string edmxToParse)
            {
                // The caller owns the returned reader and is responsible for disposing it, as
                // LoadModelFromString does.
                return global::System.Xml.XmlReader.Create(new global::System.IO.StringReader(edmxToParse));
            }
        }
    }
}
