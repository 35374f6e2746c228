/*
 * Parses text into enum T ignoring case; unknown names make Enum.Parse throw.
 */
using System;

namespace SelbeLix.Operations.Common
{
    public static class EnumExtensions
    {
        public static T ParseEnum<T>(this string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
