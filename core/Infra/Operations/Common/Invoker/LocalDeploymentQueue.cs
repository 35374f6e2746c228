/*
 * Holds the TemplateProcessor instances that run deployments on this agent, up to a maximum count.
 * Add creates and starts a processor only while a slot is free. Cleanup drops processors that
 * report they are no longer running, and StopAllAsync asks each listed processor to stop.
 */
using System.Collections.Generic;
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Infra.Operations.Common.DomainModel;
using SelbeLix.Infra.Operations.Common.OperationContracts;
using SelbeLix.Operations.DeploymentService;

namespace SelbeLix.Infra.Operations.Common.Invoker
{
    public class LocalDeploymentQueue
    {
     
        
        private IOperationsProviderFactory _operationsProviderFactory;
        private TemplateProcessorSettings _appSettings;
        private AgentDataService _dataService;
        public List<TemplateProcessor> DeploymentQueue
        {
            get { return _deploymentQueue; }
            set { _deploymentQueue = value; }
        }

        public int MaxQueueLength
        {
            get { return _maxQueueLength; }
        }

        public int CurrentQueueLength
        {
            get { return _deploymentQueue.Count; }
        }
        /// <summary>
        /// The default of 10 applies only until the constructor replaces it with the caller's
        /// value.
        /// </summary>
        private int _maxQueueLength = 10;
        private List<TemplateProcessor> _deploymentQueue = new List<TemplateProcessor>();

        public LocalDeploymentQueue(int maxQueueLength, AgentDataService dataService, IOperationsProviderFactory operationsProviderFactory, TemplateProcessorSettings appSettings)
        {
            this._maxQueueLength = maxQueueLength;
            this._dataService = dataService;
            _operationsProviderFactory = operationsProviderFactory;
            _appSettings = appSettings;

    }

        public object QueueOperationLockObject = new object();



        public bool IsSlotAvailable
        {
            get
            {
                // With a maximum of 10 and 10 entries listed, finished ones not yet cleaned up
                // included, no slot is free.
                return CurrentQueueLength < MaxQueueLength;
            }
        }

        public void Add(IDeploymentData deploymentData)
        {
            // When no slot is free, nothing is created and no error is raised.
            if (IsSlotAvailable)
            {
                var processor = new TemplateProcessor(_dataService, deploymentData, _operationsProviderFactory, _appSettings);
                _deploymentQueue.Add(processor);
                // The processor is listed before Process is called, so it counts against the limit
                // from the start.
                processor.Process();
            }
        }

        public void Remove(TemplateProcessor queueItem)
        {
            _deploymentQueue.Remove(queueItem);
        }

        public void Cleanup()
        {
            // Items are collected first and removed after the loop, because removing from a List
            // inside a foreach over it throws InvalidOperationException.
            var itemsToRemove = new List<TemplateProcessor>();
            foreach (var item in _deploymentQueue)
            {
                if (!item.IsRunning)
                {

                    itemsToRemove.Add(item);

                }
            }

            foreach (var item in itemsToRemove)
            {
                Remove(item);
            }
        }

        public void StopAllAsync()
        {
            foreach (var item in _deploymentQueue)
            {
                item.StopAsync();
            }
        }
    }
}
