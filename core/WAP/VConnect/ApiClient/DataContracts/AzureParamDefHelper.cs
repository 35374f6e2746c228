/*
 * Builds parameter definitions for Azure VM templates. Both builders put the Basic category from
 * GetAzureDefaultCategory into their first section. The Linux builder also adds a second section
 * with the Network and Storage categories from GetAzureStorageNetworkCategory. Both private
 * helpers construct new objects on each call, so every returned ParamDef has its own categories
 * and parameters.
 */
using SelbeLix.WAP.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    class AzureParamDefHelper
    {
        /// <summary>
        /// Gives a single section containing only the Basic category, with no network or storage
        /// settings.
        /// </summary>
        public static ParamDef GetAzureWindowsTemplateParamDef()
        {
            ParamDef paramDef = new ParamDef("AzureWindowsVMTemplate", "Azure Windows VM Template Configuration", null);
            Section vhdSection = new Section { Title = "Azure Windows VM Details" };
            vhdSection.Categories.Add(GetAzureDefaultCategory());
            paramDef.Sections.Add(vhdSection);
            return paramDef;
        }

        /// <summary>
        /// Gives two sections: the Basic category first, then a section with the network and
        /// storage categories.
        /// </summary>
        public static ParamDef GetAzureLinuxTemplateParamDef()
        {
            ParamDef paramDef = new ParamDef("AzureLinuxTemplate", "Linux VM Template Configuration", null);
            Section vhdSection = new Section { Title = "Azure Linux VM Details" };
            vhdSection.Categories.Add(GetAzureDefaultCategory());
            paramDef.Sections.Add(vhdSection);


            // Misc
            Section miscSection = new Section
            {
                Title = "Network and Storage Settings",
            };

            // AddRange keeps the list order, so Network comes before Storage in this section.
            miscSection.Categories.AddRange(GetAzureStorageNetworkCategory());

            paramDef.Sections.Add(miscSection);

            return paramDef;
        }

        /// <summary>
        /// Builds the Basic category with five parameters in this order: vmSize,
        /// dnsNameForPublicIP, adminUsername, adminPassword, location.
        /// </summary>
        private static global::SelbeLix.WAP.Common.Category GetAzureDefaultCategory()
        {
            global::SelbeLix.WAP.Common.Category basicCategory = new global::SelbeLix.WAP.Common.Category
            {
                CategoryName = "Basic",
            };

          
            // vmSize is an Option parameter, and its DefaultValue "Standard_A1" matches the first
            // of the four option values added below.
            Parameter vmSize = new Parameter(true,null,null,null)
            {
                Name = "vmSize",
                Label = "VM Size",
                Description = "",
                Type = "Option",
                DefaultValue = "Standard_A1",
                IsConfigurable = true,
            };

            // Each option passes the same size string as both constructor arguments.
            vmSize.OptionValues.Add(new OptionValue("Standard_A1", "Standard_A1"));
            vmSize.OptionValues.Add(new OptionValue("Standard_A2", "Standard_A2"));
            vmSize.OptionValues.Add(new OptionValue("Standard_A3", "Standard_A3"));
            vmSize.OptionValues.Add(new OptionValue("Standard_A4", "Standard_A4"));

            basicCategory.Parameters.Add(vmSize);

            basicCategory.Parameters.Add(new Parameter(true, null, null, null)
            {
                Name = "dnsNameForPublicIP",
                Label = "DNS Name",
                Description = "",
                Type = "String",
                IsConfigurable = true,
            });

            basicCategory.Parameters.Add(new Parameter(true, null, null, null)
            {
                Name = "adminUsername",
                Label = "Admin User Name",
                Description = "",
                Type = "String",
                IsConfigurable = true,
            });

            // Same shape as the other Basic text fields, except that Type is "SecureString"
            // instead of "String".
            basicCategory.Parameters.Add(new Parameter(true, null, null, null)
            {
                Name = "adminPassword",
                Label = "Admin Password",
                Description = "",
                Type = "SecureString",
                IsConfigurable = true,
            });

            // Region names appear only as semicolon-separated text in Description; the type is
            // plain String with no OptionValues, so nothing here limits input to those names.
            basicCategory.Parameters.Add(new Parameter(true, null, null, null)
            {
                Name = "location",
                Label = "location",
                Description = "East Asia;Southeast Asia;Australia East;Australia Southeast;Brazil South;North Europe;West Europe;Japan East;Japan West;Central US;East US;East US 2;North Central US;South Central US;West US",
                Type = "String",
                IsConfigurable = true,
            });



            return basicCategory;
        }

        /// <summary>
        /// Returns exactly two categories, Network then Storage; each is added to the list before
        /// its parameters are filled in.
        /// </summary>
        private static List<global::SelbeLix.WAP.Common.Category> GetAzureStorageNetworkCategory()
        {
            List<global::SelbeLix.WAP.Common.Category> categories = new List<global::SelbeLix.WAP.Common.Category>();

            global::SelbeLix.WAP.Common.Category networkCategory = new global::SelbeLix.WAP.Common.Category
            {
                CategoryName = "Network",
            };

            categories.Add(networkCategory);


            // nicName and publicIPAddressName both default to an empty string, and their
            // descriptions ask for a unique name.
            networkCategory.Parameters.Add(new Parameter(true, null, null, null)
            {
                Name = "nicName",
                Label = "NIC Name",
                Description = "Enter unique name for VM Nic",
                DefaultValue = "",
                Type = "String",
                IsConfigurable = true,
            });

            // Unlike the other two network fields, virtualNetworkName has a non-empty default,
            // "myvnet".
            networkCategory.Parameters.Add(new Parameter(true, null, null, null)
            {
                Name = "virtualNetworkName",
                Label = "Virtual Network Name",
                Description = "",
                DefaultValue = "myvnet",
                Type = "String",
                IsConfigurable = true,
            });


            networkCategory.Parameters.Add(new Parameter(true, null, null, null)
            {
                Name = "publicIPAddressName",
                Label = "Public IP AddressName",
                Description = "Enter unique name for publicIPAddressName",
                DefaultValue = "",
                Type = "String",
                IsConfigurable = true,
            });


            global::SelbeLix.WAP.Common.Category storageCategory = new global::SelbeLix.WAP.Common.Category
            {
                CategoryName = "Storage",
            };

            categories.Add(storageCategory);

            // storageAccountName sets no DefaultValue, while the container name below defaults to
            // "vhds".
            storageCategory.Parameters.Add(new Parameter(true, null, null, null)
            {
                Name = "storageAccountName",
                Label = "Storage Account Name",
                Description = "",
                Type = "String",
                IsConfigurable = true,
            });

            storageCategory.Parameters.Add(new Parameter(true, null, null, null)
            {
                Name = "vmStorageAccountContainerName",
                Label = "Storage Account Container Name",
                DefaultValue = "vhds",
                Description = "",
                Type = "String",
                IsConfigurable = true,
            });


            return categories;
        }
    }
}
