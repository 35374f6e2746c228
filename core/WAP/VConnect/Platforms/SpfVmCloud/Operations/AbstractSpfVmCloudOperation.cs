/*
 * Runs operations against an SPF VM cloud platform connection. It loads the connection record from
 * a repository by PlatformConnectionId, builds an SPF client from it on first use, and caches both
 * for the life of the operation. PlatformConnectionId must therefore be set before Connection or
 * SpfClient is first read. Parameter helpers merge the operation's input parameters with defaults
 * from a VM template, and a status-code helper sorts HTTP results.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using System.Net;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
    public abstract class AbstractSpfVmCloudOperation : VConnectOperation
    {
        private SpfVmCloudConnection _connection;
        private ICASpfClient _spfClient;

        public virtual string OpDescription => GetType().Name;

        protected internal SpfVmCloudConnection Connection
        {
            get
            {
                // Cached after the first read, so changing PlatformConnectionId afterwards does
                // not reload the connection.
                if (_connection != null)
                    return _connection;
                // The repository is disposed right after the lookup; only the built connection
                // object outlives this block.
                using (IVConnectOpsProviderRepository repo = RepositoryFactory.Create())
                {
                    IConnectionData pc = repo.GetPlatformConnection(PlatformConnectionId);
                    _connection = new SpfVmCloudConnection(pc);
                }

                return _connection;
            }
        }

        protected AbstractSpfVmCloudOperation(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        protected internal ICASpfClient SpfClient
        {
            get
            {
                // Reads Connection, so reading SpfClient first also triggers the repository
                // lookup.
                if (this._spfClient == null)
                {
                    var conn = this.Connection;
                    this._spfClient = SpfClientFactory.GetSpfClient(conn);
                }

                return this._spfClient;
            }
        }

        protected static TimeSpan ScriptTimeout = TimeSpan.FromMinutes(10.0);
        public int PlatformConnectionId { get; set; }
        public string UserEmailId { get; set; }
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Passes null, so no template defaults are merged and only input parameter values become
        /// name/value pairs.
        /// </summary>
        protected virtual JsonParameters GetParamValuesWithTemplateParams()
        {
            JsonParameters jsonParameters = new JsonParameters();
            foreach (ParamVal paramVal in GetParamValues(null).Values)
                jsonParameters.Add(paramVal.Name, paramVal.Value);
            return jsonParameters;
        }

        protected virtual ParameterValues GetParamValues() => GetParamValues(null);

        protected virtual ParameterValues GetParamValues(IVMConfigData v)
        {
            ParameterValues inputParamValues = GetInputParamValues();
            if (v == null || string.IsNullOrEmpty(v.TemplateDefParamValuesString))
                return inputParamValues;
            // Input values win: a template default is added only when no input parameter has the
            // same name, compared case-insensitively, so an input "CPU" hides a default "cpu".
            foreach (ParamVal defParamValue in ParamDefHelper.GetParamValues(v.TemplateDefParamValuesString).Values)
            {
                 if (!inputParamValues.Values.Exists(p => p.Name.Equals(defParamValue.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    inputParamValues.Values.Add(new ParamVal()
                    {
                        Name = defParamValue.Name,
                        Type = defParamValue.Type,
                        Value = defParamValue.Value
                    });
                }
            }
            return inputParamValues;
        }

        public static bool IsSuccessStatusCode(HttpStatusCode statusCode)
        {
            int statusCode1 = (int) statusCode;
            // Any 2xx code counts as success: 204 NoContent gives true, 302 Found gives false.
            return statusCode1 >= 200 && statusCode1 <= 299;
        }
    }
}
