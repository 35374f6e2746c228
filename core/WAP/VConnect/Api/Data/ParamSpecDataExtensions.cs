using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    /// <summary>
    /// A stored parameter spec as the API lists it, with its (stored encrypted) definition read back.
    /// </summary>
    public static class ParamSpecDataExtensions
    {
        public static ParamSpecInfo ToApiParamSpecInfo(this IParamSpecData data)
        {
            return new ParamSpecInfo
            {
                Id = data.Id,
                Name = data.Name,
                ConnectionTypeHint = data.ConnectionTypeHint,
                OsTypeHint = data.OsTypeHint,
                ParamDef = ParamDefHelper.GetParamDef(data.ParamDefJson, true)
            };
        }
    }
}
