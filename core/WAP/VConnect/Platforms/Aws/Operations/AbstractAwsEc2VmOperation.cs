/*
 * Base for AWS EC2 VM operations that loads and caches the AWS connection record for
 * PlatformConnectionId, keeps a single lazily created AWS client, and merges input parameter
 * values with a VM configuration's template values. PlatformConnectionId must be set before
 * Connection is first read, because the loaded connection is kept for later reads.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Aws;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Net;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    public abstract class AbstractAwsEc2VmOperation : VConnectOperation
    {
        /// <summary>
        /// Defaults to the runtime type name, so each subclass reports its own class name unless it
        /// overrides this.
        /// </summary>
        public virtual string OpDescription => GetType().Name;
        private AwsConnection _connection;
        public int PlatformConnectionId { get; set; }

        public string UserEmailId { get; set; }
        public string SubscriptionId { get; set; }

        /// <summary>
        /// The first read opens a repository from the factory, fetches the connection data by
        /// PlatformConnectionId, wraps it in AwsConnection and disposes the repository. Later reads
        /// return the cached object, so changing PlatformConnectionId afterwards has no effect.
        /// </summary>
        protected internal AwsConnection Connection
        {
            get
            {
                if (_connection != null)
                {
                    return _connection;
                }

                using (IVConnectOpsProviderRepository repository = RepositoryFactory.Create())
                {
                    IConnectionData platformConnection = repository.GetPlatformConnection(PlatformConnectionId);
                    _connection = new AwsConnection(platformConnection);
                }
                return _connection;
            }
        }

        protected AbstractAwsEc2VmOperation(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {}

        private VConnectAwsClient _awsClient;

        /// <summary>
        /// Created on first access and reused for the life of this operation instance.
        /// </summary>
        protected internal VConnectAwsClient AwsClient
        {
            get
            {
                if (_awsClient == null)
                {
                    _awsClient = new VConnectAwsClient();
                }
                return _awsClient;
            }
        }

        /// <summary>
        /// Input values win: a template value is added only when no input value has the same name,
        /// compared case-insensitively. For example, input Region=a with template region=b and
        /// Size=10 gives Region=a and Size=10. A null config returns the input values unchanged.
        /// </summary>
        protected virtual ParameterValues GetParamValues(IVMConfigData vmConfig)
        {
            ParameterValues output = GetInputParamValues();

            if (vmConfig == null)
            {
                return output;
            }

            ParameterValues templateParameters = ParamDefHelper.GetParamValues(vmConfig.TemplateDefParamValuesString);

            foreach (ParamVal keyPair in templateParameters.Values)
            {
                if (!output.Values.Exists(p => p.Name.Equals(keyPair.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    output.Values.Add(new ParamVal()
                    {
                        Name = keyPair.Name, Type = keyPair.Type, Value = keyPair.Value
                    });
                }
            }

            return output;
        }

        /// <summary>
        /// The range is inclusive, so 200 and 299 pass while 199 and 300 fail.
        /// </summary>
        public static bool IsSuccessStatusCode(HttpStatusCode statusCode)
        {
            return ((int) statusCode >= 200) && ((int) statusCode <= 299);
        }

    }
}
