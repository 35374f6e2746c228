/*
 * Holds the custom-connection shape in two forms, one for incoming data and one for data sent back
 * out. Both build from an IConnectionData: first the common fields are mapped, then the custom
 * properties are filled in over them. Those properties come from GetCustomProperties, which
 * receives the IsEncrypted flag and the named protect key. The output form also clears the values
 * of SecureString parameters.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.CustomConnection
{

    public class CustomConnectionIn : PlatformConnectionImplBase
    {
        /// <summary>
        /// The setter does nothing, so this property always reports Custom, even when a mapper or
        /// deserializer assigns another value.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.Custom; } set { } }
        public List<WAP.Common.ParamVal> Parameters { get; set; }

        /// <summary>
        /// The data constructor chains here, so these timestamps, the enabled flag and the empty
        /// Parameters list are set before any mapping runs.
        /// </summary>
        public CustomConnectionIn() : base()
        {
            this.CreatedTime = System.DateTime.UtcNow;
            this.LastUpdatedTime = System.DateTime.UtcNow;
            this.IsEnabledForServiceRequests = true;
            this.Parameters = new List<WAP.Common.ParamVal>();
        }
        public CustomConnectionIn(Public.Contracts.Provider.IConnectionData data) : this()
        {
            SelbeLix.Operations.Common.DataMapper.Map(data, this);
            // This runs after Map, so a custom property wins over a mapped value of the same name.
            SelbeLix.Operations.Common.DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));

        }
    }

    public class CustomConnectionOut : PlatformConnectionImplBase
    {
        public string Type { get { return "CustomConnection"; } }
        public string id { get { return this.ConnectionId.ToString(); } }
        public string name { get { return this.id; } }
        public string displayName { get { return this.ConnectionName; } }
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.Custom; } set { } }
        public List<WAP.Common.ParamVal> Parameters { get; set; }
        public CustomConnectionOut() : base()
        {
            this.CreatedTime = System.DateTime.UtcNow;
            this.LastUpdatedTime = System.DateTime.UtcNow;
            this.Parameters = new List<WAP.Common.ParamVal>();
            this.IsEnabledForServiceRequests = true;
            // Unlike the input form, this form starts with provisioning turned off.
            this.IsEnabledForProvisioning = false;
        }
        public CustomConnectionOut(Public.Contracts.Provider.IConnectionData data) : this()
        {
            SelbeLix.Operations.Common.DataMapper.Map(data, this);
            var customProperties = data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey");
            SelbeLix.Operations.Common.DataMapper.FillProperties(this, customProperties);
            List<WAP.Common.ParamVal> paramList = new List<WAP.Common.ParamVal>();

            // The loop clears Value on each SecureString parameter, matched without regard to
            // case, so secrets are not sent out. The new list holds the same parameter objects,
            // which are changed in place.
            foreach(var param in this.Parameters)
            {
                if (param.Type.Equals("SecureString", System.StringComparison.OrdinalIgnoreCase))
                    param.Value = null;
                paramList.Add(param);
            }
            this.Parameters = paramList;

        }
    }

}
