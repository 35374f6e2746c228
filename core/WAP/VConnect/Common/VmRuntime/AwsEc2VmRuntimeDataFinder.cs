using Amazon.EC2;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Net;

namespace SelbeLix.WAP.VConnect.Common.VmRuntime
{
    /// <summary>
    /// Helps VMStatus update service finding the right VM matching given platform, and other credentials.
    /// </summary>
    internal class AwsEc2VmRuntimeDataFinder
    {
        /// <summary>
        /// Get VM status update from an AWS EC2 environment, update data store and Cache with latest data,
        ///  when VM is not found, mark the object as Not found in data store and Cache.
        /// </summary>
        /// <param name="vConnectRepositoryFactory">IVConnectRepositoryFactory</param>
        /// <param name="repository">IVConnectRepository</param>
        /// <param name="vmConfig">IVMConfigData</param>
        /// <param name="platformData">PlatformConnectionData</param>
        /// <param name="activityId">activity id, use for tracing.</param>
        /// <returns></returns>
        public static IVMRuntimeData UpdateVMRuntimeData(IVConnectRepositoryFactory vConnectRepositoryFactory, IVConnectRepository repository, IVMConfigData vmConfig, PlatformConnectionData platformData, string activityId)
        {
            // A new provider is built on every call, and it is passed the factory twice.
            var awsConnectionProvider = GetAwsConnectionProvider(vConnectRepositoryFactory, platformData);
            try
            {
                // The VM is looked up by UniqueId rather than by name. Blocking on Result wraps
                // any fault in an AggregateException.
                var vmInfo = awsConnectionProvider.GetVirtualMachineByVmUniqueId(vmConfig.SubscriptionId, activityId, AzureResourceNames.VirtualMachine, vmConfig.Id, vmConfig.UniqueId).Result;

                if (vmInfo == null)
                {
                    // The VM is flagged as not found here, but execution still reaches the return
                    // below, which gets a null vmInfo and so returns null.
                    VMRuntimeCache.UpdateVmNotFoundInDbAndCache(repository, vmConfig, "Aws VM Instance not found");
                }

                return VMRuntimeCache.UpdateVMRuntimeDataInDbAndCache(repository, vmConfig, vmInfo);
            }
            catch (AggregateException aggrEx)
            {
                // Only a wrapped AmazonEC2Exception is handled. Any other inner exception, or
                // none, is rethrown with the AggregateException intact.
                if (aggrEx.InnerException == null)
                {
                    throw;
                }

                var awsEc2Exception = aggrEx.InnerException as AmazonEC2Exception;
                if (awsEc2Exception != null)
                {
                    return HandleAwsEc2Exception(repository, vmConfig, awsEc2Exception);

                }
                else
                {
                    throw;
                }
            }
            catch (AmazonEC2Exception ec2Ex)
            {
                // This path covers an EC2 exception raised synchronously, without the wrapping
                // that Result adds.
                return HandleAwsEc2Exception(repository, vmConfig, ec2Ex);
            }
        }

        /// <summary>
        /// The listed not-found codes, or an HTTP 404, mark the VM as not found and return null.
        /// Every other EC2 error goes back to the caller.
        /// </summary>
        private static IVMRuntimeData HandleAwsEc2Exception(IVConnectRepository repository, IVMConfigData vmConfig, AmazonEC2Exception ec2Ex)
        {
            // see AWS EC2 error code reference: https://docs.aws.amazon.com/AWSEC2/latest/APIReference/errors-overview.html

            if (ec2Ex.ErrorCode == "InvalidInstanceID.NotFound" || ec2Ex.ErrorCode == "InvalidInstanceId.NotFound" || ec2Ex.ErrorCode == "InvalidInstance.NotFound" || ec2Ex.ErrorCode == "Gateway.NotFound" || ec2Ex.StatusCode == HttpStatusCode.NotFound)
            {
                VMRuntimeCache.UpdateVmNotFoundInDbAndCache(repository, vmConfig, ec2Ex.Message);
                return null;
            }
            else
            {
                // "throw ec2Ex" resets the stack trace to this method.
                throw ec2Ex;
            }
        }

        /// <summary>
        /// Creats a new <see cref="AwsConnectionProvider"/> for given platform data
        /// </summary>
        /// <param name="vConnectRepositoryFactory">IVConnectRepositoryFactory</param>
        /// <param name="platformData">platform data</param>
        /// <returns>a new <see cref="AwsConnectionProvider"/> based on given platform data</returns>
        private static AwsConnectionProvider GetAwsConnectionProvider(IVConnectRepositoryFactory vConnectRepositoryFactory, PlatformConnectionData platformData)
        {
            // All platforms build their provider the same way: the factory is passed as both
            // repository sources, with caching on.
            return new AwsConnectionProvider(platformData, vConnectRepositoryFactory, vConnectRepositoryFactory, isAdmin: true);
        }
    }
}
