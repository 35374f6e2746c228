/*
 * Base for OpenStack VM operations; it supplies a lazily loaded platform connection, a project
 * name and merged parameter values. Connection reads the record for PlatformConnectionId on first
 * access and reuses it afterwards, so PlatformConnectionId must be set before that first read.
 * GetParamValues starts from the input values and fills gaps from the template defaults.
 * GetOpenStackClient builds a client for a given project from a fresh connection lookup.
 */
using System;
using Newtonsoft.Json;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations;
namespace SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations
{
    public abstract class AbstractOpenStackVmOperation : VConnectOperation
    {
        private OpenStackConnection _connection;

        /// <summary>
        /// Defaults to the concrete subclass's type name.
        /// </summary>
        public virtual string OpDescription => GetType().Name;
        public int PlatformConnectionId { get; set; }
        public string UserEmailId { get; set; }
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Joins the two values with a colon: UserEmailId "u" and SubscriptionId "s1" give "u:s1".
        /// </summary>
        public string OpenStackProjectName => $"{UserEmailId}:{SubscriptionId}";

        protected internal OpenStackConnection Connection
        {
            get
            {
                if (_connection != null) return _connection;
                // The context is disposed right after the read; only the built connection is kept.
                using (var context = RepositoryFactory.Create())
                {
                    var connectionData = context.GetPlatformConnection(PlatformConnectionId);
                    _connection = new OpenStackConnection(connectionData);

                }
                return _connection;
            }
        }

        protected AbstractOpenStackVmOperation(IVConnectOpsProviderRepositoryFactory repository,
            JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        protected virtual ParameterValues GetParamValues(Public.Contracts.Provider.IVMConfigData config)
        {
            ParameterValues pv = GetInputParamValues();
            // With no config, the input values are returned unchanged.
            if (config == null) return pv;
                var paramDefValues = ApiClient.DataContracts.ParamDefHelper.GetParamValues(config.TemplateDefParamValuesString);
            foreach (var ikvp in paramDefValues.Values)
            {
                // Input values take precedence: a template value is added only when no input value
                // has the same name ignoring case, so input "Size" hides template "size".
                if (!pv.Values.Exists(p => p.Name.Equals(ikvp.Name, StringComparison.OrdinalIgnoreCase)))
                    pv.Values.Add(new ParamVal() { Name = ikvp.Name, Type = ikvp.Type, Value = ikvp.Value });
            }

            return pv;
        }

        protected VConnectOpenStackClient GetOpenStackClient(IVConnectOpsProviderRepository context, string projectId)
        {
            // Fetches the connection record again through the caller's context, using the
            // ConnectionId of the cached Connection. The cast throws InvalidCastException if
            // Connection is not a PlatformConnectionImplBase.
            return new VConnectOpenStackClient(
                new OpenStackConnection(
                    context.GetPlatformConnection(((DataContracts.PlatformConnectionImplBase)Connection).ConnectionId)), projectId);
        }
    }
}
