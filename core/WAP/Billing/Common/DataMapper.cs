using System;
using System.Data.SqlTypes;
using System.Linq;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// The billing libraries' name for the operations DataMapper: maps by property name.
    /// </summary>
    public class DataMapper : SelbeLix.Operations.Common.DataMapper
    {
        /// <summary>
        /// A same-named property whose type can't take the source's value (a row's int Id onto a
        /// contract's string Id) is not mapped: the callers set those themselves.
        /// </summary>
        public static new void Map<T, K>(T source, K destObj) where K : class, new()
        {
            var sourceProperties = typeof(T).GetPublicProperties().Where(p => p.CanRead).ToList();
            foreach (var prop in typeof(K).GetPublicProperties().Where(p => p.CanWrite))
            {
                var item = sourceProperties.FirstOrDefault(p => p.Name == prop.Name);
                if (item == null) continue;
                var value = item.GetValue(source);
                try
                {
                    prop.SetValue(destObj, item.PropertyType == typeof(DateTime) && (DateTime)value == DateTime.MinValue ? SqlDateTime.MinValue.Value : value);
                }
                catch (ArgumentException)
                {
                }
            }
        }
    }
}
