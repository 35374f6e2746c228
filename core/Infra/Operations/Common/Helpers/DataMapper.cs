using System;

namespace SelbeLix.Infra.Operations.Common.Helpers
{
    /// <summary>
    /// The operations framework's property copier; the same thing as SelbeLix.Operations.Common.DataMapper.
    /// </summary>
    public class DataMapper : SelbeLix.Operations.Common.DataMapper
    {
        public static new JsonParameters GetInputProperties(object destObj, Type excludePropsDefinedInType)
        {
            return new JsonParameters(SelbeLix.Operations.Common.DataMapper.GetInputProperties(destObj, excludePropsDefinedInType));
        }

        public static new JsonParameters GetInputProperties(object destObj, params string[] excludedProps)
        {
            return new JsonParameters(SelbeLix.Operations.Common.DataMapper.GetInputProperties(destObj, excludedProps));
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Ignores case; throws on an unknown name.
        /// </summary>
        public static T ParseEnum<T>(this string value)
        {
            return SelbeLix.Operations.Common.EnumExtensions.ParseEnum<T>(value);
        }
    }
}
