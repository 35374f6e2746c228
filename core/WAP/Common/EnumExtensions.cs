/*
 * Parses a string into enum T by name, ignoring case, via Enum.Parse.
 */
using System;

namespace SelbeLix.WAP.Common
{
    public class EnumExtensions
    {
        public EnumExtensions()
        {
        }
        public static T ParseEnum<T>(string value)
        {
            return (T)System.Enum.Parse(typeof(T), value, true);
        }
    }
}
