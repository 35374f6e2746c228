/*
 * Holds one deployment record behind IDeploymentData as plain get/set properties over private
 * fields, with no validation or change tracking. The constructor stamps CreatedOn and StartTime
 * with the current UTC time, while CompletedTime stays at DateTime.MinValue until assigned.
 * StatusString is derived from Status and has no setter.
 */
using System;

namespace SelbeLix.Operations.Common
{
    public class DeploymentInfo : IDeploymentData
    {
        /// <summary>
        /// Candidate ResourceType values are compared as exact strings. The virtual-network value
        /// carries the ResourceType_ prefix, so stored data must match it including that prefix.
        /// </summary>
        public const string ResourceType_VM = "VirtualMachine";
        public const string ResourceType_ResourceGroup = "ResourceGroup";
        public const string ResourceType_Custom = "Custom";
        public const string ResourceType_VirtualNetwork = "ResourceType_VirtualNetwork";
        long _deploymentId;
        private string _deploymentName;
        private string _ownerId;
        private string _ownerEmailId;
        private string _resourceType;
        private string _resourceId;
        private string _resourceName;
        private string _operationTemplateJson;
        private DeploymentStatus _status;
        private bool _isSecureParamsEncrypted;
        private string _message;
        private string _exception;
        private JsonParameters _inputParameters;
        private DateTime _createdOn;
        private DateTime _startTime;
        private DateTime _completedTime;
        private long _deploymentRequestId;
        private string _agentId;
        private byte[] _rowVersion;

        public DeploymentInfo()
        {
            // Both timestamps use UtcNow, matching the UTC cutoffs DeploymentDataService compares
            // CreatedOn against; assigning CreatedOn later replaces this default.
            CreatedOn = DateTime.UtcNow;
            StartTime = DateTime.UtcNow;
        }

        public long DeploymentId
        {
            get
            {
                return _deploymentId;
            }
            set
            {
                _deploymentId = value;
            }
        }

        public string DeploymentName
        {
            get
            {
                return _deploymentName;
            }
            set
            {
                _deploymentName = value;
            }
        }

        public string OwnerId
        {
            get
            {
                return _ownerId;
            }
            set
            {
                _ownerId = value;
            }
        }

        public string OwnerEmailId
        {
            get
            {
                return _ownerEmailId;
            }
            set
            {
                _ownerEmailId = value;
            }
        }

        public string ResourceType
        {
            get
            {
                return _resourceType;
            }
            set
            {
                _resourceType = value;
            }
        }

        public string ResourceId
        {
            get
            {
                return _resourceId;
            }
            set
            {
                _resourceId = value;
            }
        }

        public string ResourceName
        {
            get
            {
                return _resourceName;
            }
            set
            {
                _resourceName = value;
            }
        }

        public string OperationTemplateJson
        {
            get
            {
                return _operationTemplateJson;
            }
            set
            {
                _operationTemplateJson = value;
            }
        }

        /// <summary>
        /// Read-only, so DataMapper.Map, GetInputProperties and FillProperties never write it. It
        /// always follows the current Status, e.g. DeploymentStatus.Running gives "Running".
        /// </summary>
        public string StatusString
        {
            get
            {
                return this.Status.ToString();
            }
        }

        public DeploymentStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Only stores the flag; nothing in this class encrypts or decrypts InputParameters.
        /// </summary>
        public bool IsSecureParamsEncrypted
        {
            get
            {
                return _isSecureParamsEncrypted;
            }
            set
            {
                _isSecureParamsEncrypted = value;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        public string Exception
        {
            get
            {
                return _exception;
            }
            set
            {
                _exception = value;
            }
        }

        /// <summary>
        /// Holds the reference passed in, and the getter hands back that same JsonParameters
        /// instance, so changes made through it alter this record.
        /// </summary>
        public JsonParameters InputParameters
        {
            get
            {
                return _inputParameters;
            }
            set
            {
                _inputParameters = value;
            }
        }

        /// <summary>
        /// The filters in DeploymentDataService look up the get_CreatedOn accessor on
        /// IDeploymentData by name, so renaming this property breaks them at run time.
        /// </summary>
        public DateTime CreatedOn
        {
            get
            {
                return _createdOn;
            }
            set
            {
                _createdOn = value;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
            }
        }

        /// <summary>
        /// Stays DateTime.MinValue until set, and DataMapper.Map writes SqlDateTime.MinValue into a
        /// target when it copies that value.
        /// </summary>
        public DateTime CompletedTime
        {
            get
            {
                return _completedTime;
            }
            set
            {
                _completedTime = value;
            }
        }

        public long DeploymentRequestId
        {
            get
            {
                return _deploymentRequestId;
            }
            set
            {
                _deploymentRequestId = value;
            }
        }

        /// <summary>
        /// Backed by _agentId and listed as a sortable column in DeploymentDataService under this
        /// property name.
        /// </summary>
        public string AssignedAgentId
        {
            get
            {
                return _agentId;
            }
            set
            {
                _agentId = value;
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, not a copy, so callers that modify it change
        /// this record's bytes.
        /// </summary>
        public byte[] RowVersion
        {
            get
            {
                return _rowVersion;
            }
            set
            {
                _rowVersion = value;
            }
        }
    }
}
