/*
 * Maps a template name to its parameter definition, then stamps every parameter with the title of
 * its section and the name of its category. Names are matched case-insensitively against a fixed
 * list of VMware, SPF, ARM, Azure, AWS and OpenStack template names. Any other name goes to the
 * ARM helper unchanged.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using ApiClient = SelbeLix.WAP.VConnect.ApiClient;

internal sealed class TemplateParamDefFactory
{
    /// <summary>
    /// uiVersion reaches only the VM template helpers for the spf_, esx_, aws_ and openstack_
    /// names; the ARM, Azure and network cases ignore it. A null name throws at ToLower.
    /// </summary>
    public static ParamDef GetTemplateParamDef(string name, int uiVersion)
    {
        AzureVmTemplateParamDefHelper helper = new AzureVmTemplateParamDefHelper();
        ParamDef paramDef;
        // ToLower uses the current culture; for example "AWS_Linux_Template" becomes
        // "aws_linux_template" and selects the AWS Linux definition.
        string temlpateName = name.ToLower();
        switch (temlpateName)
        {
            // The spf_ names map to VmwareParamDefHelper, while the esx_ names further down map to
            // SpfParamDefHelper.
            case "spf_windows_template":
                paramDef = ApiClient.DataContracts.VmwareParamDefHelper.GetVMWareWindowsTemplateParamDef(uiVersion);
                break;
            case "spf_linux_template":
                paramDef = ApiClient.DataContracts.VmwareParamDefHelper.GetVMWareLinuxTemplateParamDef(uiVersion);
                break;
            // Both ARM cases pass a fixed Azure resource type to the same helper method the
            // default case uses.
            case "arm_linux_template":
                paramDef = helper.GetArmTemplateParamDef("Microsoft.Compute/virtualMachines/extensions");
                break;
            case "azure_linux_template":
                paramDef = ApiClient.DataContracts.AzureParamDefHelper.GetAzureLinuxTemplateParamDef();
                break;
            case "esx_windows_template":
                paramDef = ApiClient.DataContracts.SpfParamDefHelper.GetSpfVmWindowsTemplateParamDef(uiVersion);
                break;
            case "esx_linux_template":
                paramDef = ApiClient.DataContracts.SpfParamDefHelper.GetSpfVmLinuxTemplateParamDef(uiVersion);
                break;
            case "aws_windows_template":
                paramDef = ApiClient.DataContracts.AwsParamDefHelper.GetAwsVmWindowsTemplateParamDef(uiVersion);
                break;
            case "aws_linux_template":
                paramDef = ApiClient.DataContracts.AwsParamDefHelper.GetAwsVmLinuxTemplateParamDef(uiVersion);
                break;
            case "openstack_windows_template":
                paramDef = ApiClient.DataContracts.OpenStackParamDefHelper.GetOpenStackVmWindowsTemplateParamDef(uiVersion);
                break;
            case "openstack_linux_template":
                paramDef = ApiClient.DataContracts.OpenStackParamDefHelper.GetOpenStackVmLinuxTemplateParamDef(uiVersion);
                break;
            case "arm_network_template":
                paramDef = helper.GetArmTemplateParamDef("Microsoft.Network/virtualNetworkGateways");
                break;
            case "spf_network_template":
                paramDef = ApiClient.DataContracts.VmwareParamDefHelper.GetVMWareNetworkTemplateParamDef();
                break;
            case "azure_network_template":
                paramDef = helper.GetAzureNetworkTemplateParamDef();
                break;
            case "esx_network_template":
                paramDef = ApiClient.DataContracts.SpfParamDefHelper.GetSpfNetworkTemplateParamDef();
                break;
            default:
                // Passes the caller's original name, not the lowercased one, so the helper sees
                // its casing unchanged.
                paramDef = helper.GetArmTemplateParamDef(name);
                break;
        }

        // Runs on every branch, so definitions from the default ARM path are stamped too.
        SetCategoryAndSection(paramDef);

        return paramDef;
    }
    /// <summary>
    /// Overwrites SectionId and CategoryId on each parameter, so a parameter object listed in two
    /// categories keeps the last one visited. A null Sections, Categories or Parameters collection
    /// throws during enumeration.
    /// </summary>
    private static void SetCategoryAndSection(ParamDef paramDef)
    {
        foreach (var section in paramDef.Sections)
        {
            foreach (var category in section.Categories)
            {
                foreach (var param in category.Parameters)
                {
                    param.SectionId = section.Title;
                    param.CategoryId = category.CategoryName;
                }
            }
        }
    }
}
