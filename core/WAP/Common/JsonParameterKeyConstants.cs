namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Parameter Name constants to be used in Json Parameters
    /// </summary>
    public class JsonParameterKeyConstants
    {
        /// <summary>
        /// Parameter name to get the platform connection Id in the case of deploliyng azure resources
        /// </summary>
        public const string PlatformConnectionId = "PlatformConnectionId";

        /// <summary>
        /// Parameter name to get the network name in the case of deploliyng organization network
        /// </summary>
        public const string NetworkName = "NetworkName1";

        /// <summary>
        /// Parameter name to get the datastore hint in the case of deploliyng organization network
        /// </summary>
        public const string DataStoreHint = "DataStoreHint";
    }
}
