/*
 * Resolves a VM template definition from a string that may hold a numeric id or a display name.
 * GetTemplate tries an id lookup when the string parses as an integer, then falls back to name
 * matching, which tries an exact match, then a case-insensitive prefix, then a case-insensitive
 * suffix.
 */
using System;
using System.Linq;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;


namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class ResourceTemplateDeploymentHelper
    {


        public static IVSphereVMTemplateDefData GetTemplate(IVConnectOpsProviderRepository context, string vmTemplateName)
        {
            int vmTemplateId;
            IVSphereVMTemplateDefData template = null;
            if (Int32.TryParse(vmTemplateName, out vmTemplateId))
            {
                template = GetTemplateWithVmTemplateId(context, vmTemplateId);
            }
            // A numeric string whose id lookup returns null still gets name matching, so "2019"
            // can match a template named "2019".
            return template ?? GetTemplateWithDisplayName(context, vmTemplateName);
        }

        public static IVSphereVMTemplateDefData GetTemplateWithVmTemplateId(IVConnectOpsProviderRepository context, int vmTemplateId)
        {
            var template = context.GetVMTemplateDef(vmTemplateId);
            return template;
        }

        public static IVSphereVMTemplateDefData GetTemplateWithDisplayName(IVConnectOpsProviderRepository context, string displayName)
        {
            // The exact match is case-sensitive, and the first of several equal names wins.
            var template = context.GetVMTemplateDefs(true).FirstOrDefault(m => m.DisplayName == displayName);
            if (template == null)
            {
                // For example, "win" matches "Windows Server".
                template = context.GetVMTemplateDefs(true).FirstOrDefault(m => m.DisplayName.StartsWith(displayName, StringComparison.InvariantCultureIgnoreCase));
            }
            if (template == null)
            {
                template = context.GetVMTemplateDefs(true).FirstOrDefault(m => m.DisplayName.StartsWith(displayName, StringComparison.InvariantCultureIgnoreCase));
            }
            if (template == null)
            {
                template = context.GetVMTemplateDefs(true).FirstOrDefault(m => m.DisplayName.EndsWith(displayName, StringComparison.InvariantCultureIgnoreCase));
            }
            // Null when no stage matches.
            return template;
        }

    }
}
