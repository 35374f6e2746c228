/*
 * Carries the arguments of one network deployment as a single value: the subscription, the user,
 * the network inputs, the resource template id and two callbacks from NetworkDeploymentsCreator.
 * Every property is set once in the constructor and is only read afterwards. The class does no
 * validation and no work of its own, so null or empty values pass straight through to the code
 * that reads them.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using ProviderData = SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.Common.VConnect;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Immutable bundle for a network deployment. All values are fixed in the constructor and the
    /// setters are private.
    /// </summary>
    public class CreateNetworkDeploymentParams
    {
        private string _subscriptionId;
        private string _userName;
        private ICollection<NetworkInput> _inputs;
        private NetworkDeploymentsCreator.CreateResourceConfigDelegate _createResourceConfigFn;
        private NetworkDeploymentsCreator.AddNetworkDeploymentDelegate _addNetworkDeploymentFn;
        
        /// <summary>
        /// Arguments are stored as given, with no null checks. The two delegates supply how
        /// resource configs and deployments are created.
        /// </summary>
        public CreateNetworkDeploymentParams(string subscriptionId, 
            string userName, 
            ICollection<NetworkInput> inputs, 
            long resourceTemplateId,
            NetworkDeploymentsCreator.CreateResourceConfigDelegate createResourceConfigFn,
            NetworkDeploymentsCreator.AddNetworkDeploymentDelegate addNetworkDeploymentFn)
        {
            // These assignments go through the private setters, which only copy the value into the
            // backing field.
            SubscriptionId = subscriptionId;
            UserName = userName;
            // The collection is held by reference, so changes the caller makes afterwards are seen
            // through Inputs.
            Inputs = inputs;
            CreateResourceConfigFn = createResourceConfigFn;
            AddNetworkDeploymentFn = addNetworkDeploymentFn;
            // ResourceTemplateId is a long and cannot be null, so a caller without a template
            // still has to pass a number. A zero is stored as given.
            ResourceTemplateId = resourceTemplateId;
        }

        public string SubscriptionId
        {
            get
            {
                return _subscriptionId;
            }
            private set
            {
                _subscriptionId = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            private set
            {
                _userName = value;
            }
        }

        /// <summary>
        /// Uses an auto-property, while the other properties wrap explicit backing fields. Both
        /// forms behave the same for readers.
        /// </summary>
        public long ResourceTemplateId { get; private set; }

        /// <summary>
        /// Readers receive the caller's own collection, so adding to or removing from it through
        /// this property changes the caller's data as well.
        /// </summary>
        public ICollection<NetworkInput> Inputs
        {
            get
            {
                return _inputs;
            }
            private set
            {
                _inputs = value;
            }
        }

        /// <summary>
        /// Nothing here invokes this delegate; the object only holds it. A null delegate is
        /// therefore noticed only when some consumer calls it.
        /// </summary>
        public NetworkDeploymentsCreator.CreateResourceConfigDelegate CreateResourceConfigFn
        {
            get
            {
                return _createResourceConfigFn;
            }
            private set
            {
                _createResourceConfigFn = value;
            }
        }

        /// <summary>
        /// Handled like CreateResourceConfigFn: it is stored, and it is never invoked here.
        /// </summary>
        public NetworkDeploymentsCreator.AddNetworkDeploymentDelegate AddNetworkDeploymentFn
        {
            get
            {
                return _addNetworkDeploymentFn;
            }
            private set
            {
                _addNetworkDeploymentFn = value;
            }
        }
    }
}
