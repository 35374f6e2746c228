namespace SelbeLix.AzureStack.Billing.Resources.Service {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelbeLix.AzureStack.Billing.Resources.Service.Resources", typeof(Resources).Assembly);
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
        
        public static string DatabaseCallerCredType {
            get {
                return ResourceManager.GetString("DatabaseCallerCredType", resourceCulture);
            }
        }
        
        public static string DatabaseCreateStatusAllocating {
            get {
                return ResourceManager.GetString("DatabaseCreateStatusAllocating", resourceCulture);
            }
        }
        
        public static string DatabaseCreateStatusCleaning {
            get {
                return ResourceManager.GetString("DatabaseCreateStatusCleaning", resourceCulture);
            }
        }
        
        public static string DatabaseCreateStatusCreate {
            get {
                return ResourceManager.GetString("DatabaseCreateStatusCreate", resourceCulture);
            }
        }
        
        public static string DatabaseResourceType {
            get {
                return ResourceManager.GetString("DatabaseResourceType", resourceCulture);
            }
        }
        
        public static string DefaultEditionName {
            get {
                return ResourceManager.GetString("DefaultEditionName", resourceCulture);
            }
        }
        
        public static string DefaultPassword {
            get {
                return ResourceManager.GetString("DefaultPassword", resourceCulture);
            }
        }
        
        public static string HostingServerDatabaseCountMetricName {
            get {
                return ResourceManager.GetString("HostingServerDatabaseCountMetricName", resourceCulture);
            }
        }
        
        public static string HostingServerTotalAllottedSpaceMetricName {
            get {
                return ResourceManager.GetString("HostingServerTotalAllottedSpaceMetricName", resourceCulture);
            }
        }
        
        public static string NotificationStatusFailed {
            get {
                return ResourceManager.GetString("NotificationStatusFailed", resourceCulture);
            }
        }
        
        public static string NotificationStatusStarting {
            get {
                return ResourceManager.GetString("NotificationStatusStarting", resourceCulture);
            }
        }
        
        public static string NotificationStatusSucceeded {
            get {
                return ResourceManager.GetString("NotificationStatusSucceeded", resourceCulture);
            }
        }
        
        public static string SqlServerDisplayName {
            get {
                return ResourceManager.GetString("SqlServerDisplayName", resourceCulture);
            }
        }
        
        public static string UsageConsumedSpaceMeterName {
            get {
                return ResourceManager.GetString("UsageConsumedSpaceMeterName", resourceCulture);
            }
        }
        
        public static string UsageDBCountDisplayName {
            get {
                return ResourceManager.GetString("UsageDBCountDisplayName", resourceCulture);
            }
        }
        
        public static string UsageDBCountUnit {
            get {
                return ResourceManager.GetString("UsageDBCountUnit", resourceCulture);
            }
        }
        
        public static string UsageDBSizeDisplayName {
            get {
                return ResourceManager.GetString("UsageDBSizeDisplayName", resourceCulture);
            }
        }
        
        public static string UsageDBSizeUnit {
            get {
                return ResourceManager.GetString("UsageDBSizeUnit", resourceCulture);
            }
        }
        
        public static string UsageProvisionedSpaceMeterName {
            get {
                return ResourceManager.GetString("UsageProvisionedSpaceMeterName", resourceCulture);
            }
        }
    }
}
