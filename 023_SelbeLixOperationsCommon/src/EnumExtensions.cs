using System;

namespace SelbeLix.Operations.Common
{
    public class EnumExtensions
    {
        public EnumExtensions()
        {
        }

        /// <summary>
        /// Ignores case; throws on null or an unknown name.
        /// </summary>
        public static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
