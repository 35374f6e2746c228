/*
 * Discovers payment gateway plugins once per process and shares them with every service derived
 * from this class. The first constructor call loads each DLL in the PaymentGateways folder under
 * the bin directory. It then picks the types implementing IPaymentGatewayConnection that carry
 * PaymentGatewayAttribute, and records for each its short name together with the first types in
 * the same assembly implementing the implementor service, customer profile, tenant payment profile
 * and tenant payment interfaces. The list is held in a static property, so later constructors skip
 * the scan. Lookups by short name go through GetPaymentGatewayType.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SelbeLix.Payment.Contracts;
using SelbeLix.Payment.Contracts.Attributes;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Payment.Contracts.DataContracts;
using CustomerProfile = SelbeLix.Payment.Contracts.DataContracts.CustomerProfile;
using ITenantBasicProfile = SelbeLix.WAP.Billing.Common.Contracts.ITenantBasicProfile;
using DataMapper = SelbeLix.WAP.Billing.Common.DataMapper;

namespace SelbeLix.Payment.Services
{
    public class AdminTenantServiceBase
    {
        /// <summary>
        /// Derived services use this factory to open a short-lived repository per operation and
        /// hand it to plugin implementor services.
        /// </summary>
        protected IPaymentRepositoryFactory _factory;

        public AdminTenantServiceBase(IPaymentRepositoryFactory factory)
        {
            _factory = factory;
            SetSupportedPaymentGatewayTypes();
        }

        /// <summary>
        /// Static and publicly settable, so all instances share one list; it stays null until the
        /// first constructor runs.
        /// </summary>
        public static List<PaymentGatewayType> SupportedPaymentGatewayTypes { get; set; }

        /// <summary>
        /// Computed once at type initialization from the application's base directory.
        /// </summary>
        public static readonly String WebAppBinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
        /// <summary>
        /// Serializes the check-and-fill so that concurrent first constructors trigger only one
        /// scan.
        /// </summary>
        private static readonly object UpdateLock = new object();
        private const string PaymentGatewaysFolderName = "PaymentGateways";

        public static PaymentGatewayType GetPaymentGatewayType(string gatewayType)
        {
            // Matches on the short name ignoring case, so "Sample" and "sample" find the same
            // entry; it returns null when nothing matches and throws if two entries share a name.
            return SupportedPaymentGatewayTypes.SingleOrDefault(x => x.Name.Equals(gatewayType, StringComparison.OrdinalIgnoreCase));
        }

        private static void SetSupportedPaymentGatewayTypes()
        {
            lock (UpdateLock)
            {
                var type = typeof(IPaymentGatewayConnection);
                // skip if already initialized

                if (SupportedPaymentGatewayTypes != null) return;

                // The list is assigned before the scan starts, so if loading throws, later
                // constructors see a non-null list and do not scan again.
                SupportedPaymentGatewayTypes = new List<PaymentGatewayType>();

                //read from the bin folder
                var directory = Path.Combine(WebAppBinPath, PaymentGatewaysFolderName);
                // Directory.GetFiles throws if the folder is missing; only files ending in .dll
                // are loaded.
                var files = Directory.GetFiles(directory, "*.dll");
                // Assembly.LoadFile loads each plugin from its full path.
                var assemblies = files.Select(Assembly.LoadFile).ToList();

                foreach (var assemblyType in assemblies
                    .SelectMany(domainAssembly => domainAssembly.GetTypes(), (domainAssembly, assemblyType) => new { domainAssembly, assemblyType })
                    .Where(x => type.IsAssignableFrom(x.assemblyType))
                    .Select(x => x.assemblyType)
                    .ToArray())
                {
                    // SingleOrDefault throws if a type carries the attribute more than once.
                    var attribute = assemblyType.GetCustomAttributes<PaymentGatewayAttribute>().SingleOrDefault();

                    if (attribute == null)
                        return;

                    // The short name is the part before "PaymentGatewayConnection"; for
                    // "SamplePaymentGatewayConnection" the index is 6, which gives the name
                    // "Sample".
                    var index = assemblyType.Name.IndexOf("PaymentGatewayConnection", StringComparison.Ordinal);

                    SupportedPaymentGatewayTypes.Add(new PaymentGatewayType
                    {
                        Name = assemblyType.Name.Substring(0, index),
                        Type = assemblyType,
                        ImplementorServiceType = GetUnderlyingTypeFromAssembly(typeof(IPaymentGatewayImplementorService), assemblyType.Assembly),
                        CustomerProfileType = GetUnderlyingTypeFromAssembly(typeof(ICustomerProfile), assemblyType.Assembly),
                        TenantPaymentProfileType = GetUnderlyingTypeFromAssembly(typeof(ITenantPaymentProfile), assemblyType.Assembly),
                        TenantPaymentType = GetUnderlyingTypeFromAssembly(typeof(ITenantPayment), assemblyType.Assembly),
                        Assembly = assemblyType.Assembly
                    });

                }
            }
        }

        /// <summary>
        /// Returns the first type, in GetTypes order, that can be assigned to the interface, or
        /// null when the assembly has none.
        /// </summary>
        private static Type GetUnderlyingTypeFromAssembly(Type interfaceTypeToFind, Assembly assembly)
        {
            return assembly.GetTypes().FirstOrDefault(interfaceTypeToFind.IsAssignableFrom);
        }

        /// <summary>
        /// Copies the tenant's basic profile onto a new CustomerProfile through DataMapper.
        /// </summary>
        public CustomerProfile GetCustomerProfile(ITenantBasicProfile basicProfile)
        {
            var profile = new CustomerProfile();

            DataMapper.Map(basicProfile, profile);

            return profile;
        }
    }
}
