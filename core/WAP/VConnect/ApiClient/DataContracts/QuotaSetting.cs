/*
 * A serializable key/value quota pair; Order puts Key before Value, and ExtensionData lets
 * DataContractSerializer keep unknown members when round-tripping.
 */
using System.Runtime.Serialization;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class QuotaSetting : IExtensibleDataObject
    {
        [DataMember(Order = 0, IsRequired = false)]
        public string Key { get; set; }

        [DataMember(Order = 1, IsRequired = false)]
        public string Value { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
