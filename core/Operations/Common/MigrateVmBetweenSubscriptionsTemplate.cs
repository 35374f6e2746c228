namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// This class defines the Vm Migration Operations.
    /// </summary>
    public class MigrateVmBetweenSubscriptionsTemplate : BaseVMOperationTemplate
    {
        private string vmName;
        private string vmId;
        private string resourcePoolName;
        private string folderName;
        private string rootFolderPath;
        private string newSubscriptionId;
        private string newAdminId;
        private long newResourceGroupId;
        private string newRootFolderPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrateVmBetweenSubscriptionsTemplate"/> class.
        /// </summary>
        /// <param name="vmName">Name of the vm.</param>
        /// <param name="vSphereConnectionId">The v sphere connection identifier.</param>
        /// <param name="vmConfigDataId">The vm configuration data identifier.</param>
        /// <param name="vmId">The vm identifier.</param>
        /// <param name="newSubscriptionId">The new subscription identifier.</param>
        /// <param name="newAdminId">The new admin identifier.</param>
        /// <param name="newResourceGroupId">The new resource group identifier.</param>
        /// <param name="newRootFolderPath">Name of the new root folder.</param>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="userEmailId">The user email identifier.</param>
        /// <param name="resourcePoolName">Name of the resource pool.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="rootFolderPath">The root folder path.</param>
        /// <param name="templatesSubLookupPath">The templates sub lookup path.</param>
        /// <param name="operationTemplateFileName">Name of the operation template file.</param>
        public MigrateVmBetweenSubscriptionsTemplate(
            string vmName,
            int vSphereConnectionId,
            int vmConfigDataId,
            string vmId,
            string newSubscriptionId,
            string newAdminId,
            long newResourceGroupId,
            string newRootFolderPath,
            string subscriptionId, 
            string userEmailId, 
            string resourcePoolName, 
            string folderName, 
            string rootFolderPath, 
            string templatesSubLookupPath, 
            string operationTemplateFileName) : base(vSphereConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, -1, templatesSubLookupPath, operationTemplateFileName)
        {
            // Init runs before the fields are set, so anything it builds cannot read these values
            // yet.
            this.Init();
            this.NewSubscriptionId = newSubscriptionId;
            // Set again here, although the base constructor already receives the same name.
            this.VMName = vmName;
            this.FolderName = folderName;
            this.RootFolderPath = rootFolderPath;
            this.ResourcePoolName = resourcePoolName;
            this.NewAdminId = newAdminId;
            this.NewResourceGroupId = newResourceGroupId;
            this.NewRootFolderPath = newRootFolderPath;
            this.VMId = vmId;
        }

        /// <summary>
        /// Gets or sets the name of the vm.
        /// </summary>
        public string VMName
        {
            get
            {
                return vmName;
            }

            set
            {
                vmName = value;
            }
        }

        /// <summary>
        /// Gets or sets the vm identifier.
        /// </summary>
        public string VMId
        {
            get
            {
                return vmId;
            }

            set
            {
                vmId = value;
            }
        }

        /// <summary>
        /// Gets or sets Name of the resource pool.
        /// </summary>
        public string ResourcePoolName
        {
            get
            {
                return resourcePoolName;
            }

            set
            {
                resourcePoolName = value;
            }
        }

        /// <summary>
        /// Gets or sets Name of the folder.
        /// </summary>
        public string FolderName
        {
            get
            {
                return folderName;
            }

            set
            {
                folderName = value;
            }
        }

        /// <summary>
        /// Gets or sets the root folder path.
        /// </summary>
        public string RootFolderPath
        {
            get
            {
                return rootFolderPath;
            }

            set
            {
                rootFolderPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the new subscription identifier.
        /// </summary>
        public string NewSubscriptionId
        {
            get
            {
                return newSubscriptionId;
            }

            set
            {
                newSubscriptionId = value;
            }
        }

        /// <summary>
        /// Gets or sets the new admin identifier.
        /// </summary>
        public string NewAdminId
        {
            get
            {
                return newAdminId;
            }

            set
            {
                newAdminId = value;
            }
        }

        /// <summary>
        /// Gets or sets the new resource group identifier.
        /// </summary>
        public long NewResourceGroupId
        {
            get
            {
                return newResourceGroupId;
            }

            set
            {
                newResourceGroupId = value;
            }
        }

        /// <summary>
        /// Gets or sets the new root folder path.
        /// </summary>
        public string NewRootFolderPath
        {
            get
            {
                return newRootFolderPath;
            }

            set
            {
                newRootFolderPath = value;
            }
        }

        /// <summary>
        /// Gets the name of the deployment.
        /// </summary>
        public override string DeploymentName
        {
            // For example, a VM named web01 with config data 7 moving to subscription abc gives
            // "web01_7_abc"; a null part becomes an empty piece.
            get { return $"{VMName}_{VMConfigDataId}_{NewSubscriptionId}"; }
        }

        /// <summary>
        /// Get's the VM operation's deployment data.
        /// </summary>
        /// <returns>returns a basic deployment data object</returns>
        public override IDeploymentData GetDeploymentData()
        {
            return this.GetBasicDeploymentData();
        }

        /// <summary>
        /// Adds the default operation template items.
        /// </summary>
        protected override void AddDefaultOperationTemplateItems()
        {
            // The full type name identifies this template, while the item below uses the short
            // name.
            Name = typeof(MigrateVmBetweenSubscriptionsTemplate).FullName;
            OperationTemplateItem operationTemplateItem = new OperationTemplateItem()
            {
                Name = "MigrateVmBetweenSubscriptionsTemplate",
                Label = "Migrate Vm Between Subscriptions",
                Provider = "SelbeLix",
                Type = OperationTemplateItemType.Operation
            };

            // Tells the first item which operation document to run.
            operationTemplateItem.Params.Add("OperationDocument", "MigrateVmBetweenSubscription.xml");

            // Order matters: the migration item is added before the script item, so it comes first
            // in the list.
            this.Operations.Add(operationTemplateItem);

            OperationTemplateItem operationTemplateItem2 = new OperationTemplateItem()
            {
                Name = "ScriptOperationTemplate",
                Label = "Executing Script",
                Provider = "SelbeLix",
                Type = OperationTemplateItemType.Operation
            };

            // The script item is added without parameters.
            this.Operations.Add(operationTemplateItem2);
        }
    }
}
