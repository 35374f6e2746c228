using System;
using System.ComponentModel;
using System.Linq;

namespace SelbeLix.Csp.Provider.PartnerCenter
{
    /// <summary>
    /// Provider names used as log sources.
    /// </summary>
    public enum EnumProvider
    {
        Csp
    }

    public static class EnumDescriptionExtensions
    {
        /// <summary>
        /// The value's [Description] text (e.g. the OAuth2 grant_type), or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = field == null ? null : field.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return description != null ? description.Description : value.ToString();
        }
    }
}
