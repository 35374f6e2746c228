/*
 * Extension that reads a public property by name through reflection; an unknown name makes
 * GetProperty return null, and the call then throws.
 */
namespace SelbeLix.WAP.Billing.Common.SharedUtils
{
    public static class ObjectHelper
    {
        public static object GetPropertyValueInObject(this object obj, string propertyName)
        {
            obj.GetType().GetProperty(propertyName).GetValue(obj, null);
            return obj.GetType().GetProperty(propertyName).GetValue(obj, null);
        }
    }
}
