namespace SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud.Objects
{
    /// <summary>
    /// Details of an attached VM subnet
    /// </summary>
    public class AttachVmSubnetResultDetails
    {
        /// <summary>
        /// Gets or sets the subnet name.
        /// </summary>
        /// <value>The name of the subnet.</value>
        public string SubnetName { get; set; }

        /// <summary>
        /// Gets or sets the custom properties.
        /// </summary>
        /// <value>The custom properties.</value>
        public string CustomProperties { get; set; }
    }
}
