/*
 * Exposes the admin operations for payment gateway connections: listing the discovered gateway
 * plugin types, describing how to create a connection for one, and creating and fetching stored
 * connections. Every type lookup matches the caller's string against the full type name of an
 * entry in the shared static SupportedPaymentGatewayTypes list, ignoring case. Creation follows a
 * fixed order: instantiate the plugin's connection class, fill it from the submitted key/value
 * pairs, validate it, and only then wrap it for persistence and save it. Each call that touches
 * storage opens its own repository from the factory and disposes it before returning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using SelbeLix.Payment.Contracts;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common;
using Log = SelbeLix.Payment.Contracts.Log;

namespace SelbeLix.Payment.Services
{
    public class AdminPaymentGatewayConnectionService : AdminTenantServiceBase, IAdminPaymentGatewayConnectionService
    {
        /// <summary>
        /// The base constructor fills the shared gateway list the first time any derived service is
        /// built, so every method below reads an already scanned list.
        /// </summary>
        public AdminPaymentGatewayConnectionService(IPaymentRepositoryFactory factory)
            : base(factory)
        {

        }

        public FieldDefinition GetSupportedGateways()
        {
            // Each option pairs a gateway's short name, for display, with its connection class's
            // full type name as the value, which is the string the other methods here take as
            // implementationTypeFullName.
            var paymentGatewayResultField = new FieldDefinition
            {
                Name = "PaymentGateways",
                Type = typeof(List<Contracts.DataContracts.PaymentGatewayType>),
                DisplayName = "Payment Gateways",
                HelpText = "Configured Payment Gateways",
                IsEditable = true,
                IsRequired = true,
                RenderType = Contracts.Attributes.RenderType.SingleBox,
                IsSensitiveData = false,
                MaxLength = -1,
                FieldType = FieldType.List,
                Options = new List<FieldOption>()
            };

            // With no discovered gateways the field is still returned, carrying an empty option
            // list.
            if (!SupportedPaymentGatewayTypes.Any())
                return paymentGatewayResultField;

            foreach (var pgType in SupportedPaymentGatewayTypes)
            {
                var option = new FieldOption(pgType.Name, pgType.Type.FullName);
                paymentGatewayResultField.Options.Add(option);
            }

            return paymentGatewayResultField;
        }

        public PaymentGatewayConnectionDefinition GetPaymentGatewayCreateDefinition(string implementationTypeFullName)
        {
            // SingleOrDefault yields null when no type matches, and that null is returned as is;
            // it throws if two registered types share a full name that differs only by case. The
            // definition receives the plugin DLL's file path from Assembly.Location.
            var paymentGatewayType = SupportedPaymentGatewayTypes.SingleOrDefault(x => x.Type.FullName.EqualsIgnoreCaseInvarientCulture(implementationTypeFullName));
            return paymentGatewayType == null ? null : new PaymentGatewayConnectionDefinition(paymentGatewayType.Type, paymentGatewayType.Assembly.Location);
        }

        public long CreatePaymentGatewayConnection(string implementationTypeFullName, Dictionary<string, string> paramValues)
        {
            var paymentGatewayType = SupportedPaymentGatewayTypes.SingleOrDefault(x => x.Type.FullName.EqualsIgnoreCaseInvarientCulture(implementationTypeFullName));

            if (paymentGatewayType == null)
            {
                // The same formatted text is both logged and used as the exception message.
                const string message = "No gateway types registered for the type {0}";
                Log.WriteError("SelbeLix.WAP.Billing.Payments", string.Format(message, implementationTypeFullName));
                throw new Exception(string.Format(message, implementationTypeFullName));
            }

            // create gateway entity
            var paymentGatewayEntity = (IPaymentGatewayConnection)Activator.CreateInstance(paymentGatewayType.Type);
            // Activator.CreateInstance(Type) needs a public parameterless constructor on the
            // connection class; Map then copies the submitted values onto the new instance before
            // validation sees it.
            paymentGatewayEntity.Map(paramValues);

            var valResult = ValidationHelper.ValidateEntity(paymentGatewayEntity);
            if (valResult.HasError)
            {
                // Error messages are joined with no separator, so "A is required." and "B is too
                // long." become "A is required.B is too long." in the logged and thrown text.
                var errorDetails = new StringBuilder();
                foreach (var error in valResult.Errors)
                {
                    errorDetails.Append(error.ErrorMessage);
                }
                var message = string.Format("Invalid data values passed for gateway type. Error: {0}", errorDetails);
                Log.WriteError("SelbeLix.WAP.Billing.Payments", message);
                throw new Exception(message);
            }

            // save gateway entity
            var paymentGatewayData = new PaymentGatewayConnectionData(paymentGatewayEntity);
            using (var paymentRepository = _factory.Create())
            {
                var newGateway = paymentRepository.AddPaymentGatewayConnection(paymentGatewayData);
                // The ternary runs SaveChanges before reading Id, and returns 0 when no rows were
                // written, so callers must treat 0 as a failed create.
                return paymentRepository.SaveChanges() > 0 ? newGateway.Id : 0;
            }
        }

        public IPaymentGatewayConnectionData GetPaymentGatewayConnection(string implementationTypeFullName, long connectionId)
        {
            // Only positive ids are accepted; zero or negative ids throw before the type lookup or
            // any storage access.
            if (connectionId <= 0)
                throw new ArgumentException("connectionId is invalid.", "connectionId");

            var paymentGatewayType = SupportedPaymentGatewayTypes.SingleOrDefault(x => x.Type.FullName.EqualsIgnoreCaseInvarientCulture(implementationTypeFullName));

            // An unregistered type name is logged and thrown even though the query below filters
            // only by connection id.
            if (paymentGatewayType == null)
            {
                const string message = "No gateway types registered for the type {0}";
                Log.WriteError("SelbeLix.WAP.Billing.Payments", string.Format(message, implementationTypeFullName));
                throw new Exception(string.Format(message, implementationTypeFullName));
            }

            using (var paymentRepository = _factory.Create())
            {
                // FirstOrDefault materializes the match, or null, before the repository is
                // disposed at the end of the using block.
                return paymentRepository.GetPaymentGatewayConnections().FirstOrDefault(x => x.Id == connectionId);
            }
        }
    }
}
