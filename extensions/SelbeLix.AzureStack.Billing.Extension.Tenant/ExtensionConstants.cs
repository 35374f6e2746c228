/*
 * Declares an empty class whose only member is a public parameterless constructor.
 */
using System.ComponentModel.Composition;

namespace SelbeLix.AzureStack.Billing.Extension.Tenant
{
    public class ExtensionConstants
    {
        public ExtensionConstants()
        {
        }
    }
}
