using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    /// <summary>
    /// A VM template as a connection lists it: id, names and the connection it belongs to.
    /// </summary>
    public class VMTemplateBasicInfo
    {
        public int VMTemplateId { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public static explicit operator VMTemplateBasicInfo(SelbeLix.WAP.VConnect.Api.Data.VMTemplateDefData data)
        {
            return new VMTemplateBasicInfo { VMTemplateId = data.VMTemplateId, Name = data.Name, DisplayName = data.DisplayName, ConnectionId = data.ConnectionId, ConnectionType = data.ConnectionType ?? ConnectionTypeEnum.Unknown };
        }
    }
}
