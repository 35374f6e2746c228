namespace SelbeLix.AzureStack.Billing.Resources.Service {
    /// <summary>
    ///   Provides localized strings for Event traces.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class EventTraces {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal EventTraces() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelbeLix.AzureStack.Billing.Resources.Service.EventTraces", typeof(EventTraces).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string event_CreateDBEnd {
            get {
                return ResourceManager.GetString("event_CreateDBEnd", resourceCulture);
            }
        }
        
        public static string event_CreateDBStart {
            get {
                return ResourceManager.GetString("event_CreateDBStart", resourceCulture);
            }
        }
        
        public static string event_CreateHostingServerEnd {
            get {
                return ResourceManager.GetString("event_CreateHostingServerEnd", resourceCulture);
            }
        }
        
        public static string event_CreateHostingServerStart {
            get {
                return ResourceManager.GetString("event_CreateHostingServerStart", resourceCulture);
            }
        }
        
        public static string event_CreateServerGroupEnd {
            get {
                return ResourceManager.GetString("event_CreateServerGroupEnd", resourceCulture);
            }
        }
        
        public static string event_CreateServerGroupStart {
            get {
                return ResourceManager.GetString("event_CreateServerGroupStart", resourceCulture);
            }
        }
        
        public static string event_DeleteResourceEnd {
            get {
                return ResourceManager.GetString("event_DeleteResourceEnd", resourceCulture);
            }
        }
        
        public static string event_DeleteResourceStart {
            get {
                return ResourceManager.GetString("event_DeleteResourceStart", resourceCulture);
            }
        }
        
        public static string event_GetResourceEnd {
            get {
                return ResourceManager.GetString("event_GetResourceEnd", resourceCulture);
            }
        }
        
        public static string event_GetResourceStart {
            get {
                return ResourceManager.GetString("event_GetResourceStart", resourceCulture);
            }
        }
        
        public static string event_InaccessibleSqlServer {
            get {
                return ResourceManager.GetString("event_InaccessibleSqlServer", resourceCulture);
            }
        }
        
        public static string event_NonExistentResource {
            get {
                return ResourceManager.GetString("event_NonExistentResource", resourceCulture);
            }
        }
        
        public static string event_ResourceAlreadyExists {
            get {
                return ResourceManager.GetString("event_ResourceAlreadyExists", resourceCulture);
            }
        }
        
        public static string event_UnexpectedExceptionCreateDB {
            get {
                return ResourceManager.GetString("event_UnexpectedExceptionCreateDB", resourceCulture);
            }
        }
        
        public static string event_UnexpectedExceptionCreateDBRecord {
            get {
                return ResourceManager.GetString("event_UnexpectedExceptionCreateDBRecord", resourceCulture);
            }
        }
        
        public static string event_UnexpectedExceptionCreateLogin {
            get {
                return ResourceManager.GetString("event_UnexpectedExceptionCreateLogin", resourceCulture);
            }
        }
        
        public static string event_UpdateDBEnd {
            get {
                return ResourceManager.GetString("event_UpdateDBEnd", resourceCulture);
            }
        }
        
        public static string event_UpdateDBStart {
            get {
                return ResourceManager.GetString("event_UpdateDBStart", resourceCulture);
            }
        }
        
        public static string event_UpdateHostingServerEnd {
            get {
                return ResourceManager.GetString("event_UpdateHostingServerEnd", resourceCulture);
            }
        }
        
        public static string event_UpdateHostingServerStart {
            get {
                return ResourceManager.GetString("event_UpdateHostingServerStart", resourceCulture);
            }
        }
    }
}
