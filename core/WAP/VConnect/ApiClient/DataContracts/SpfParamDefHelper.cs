/*
 * Builds parameter definitions for a Windows VM template, a Linux VM template and a network
 * template. Each ParamDef holds Sections, each Section holds Categories, and each Category holds
 * Parameters; the sections appear in the order they are added. The VM templates get one network
 * category per NIC, followed by an OS customization section. Each NIC's subnet parameter gets a
 * script data source from SpfDataSourceHelper, tied to that NIC's network parameter by the shared
 * numeric suffix.
 */
using System;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    internal class SpfParamDefHelper
    {
        /// <summary>
        /// The network section is filled before it is added, and it is added before the OS section,
        /// so network settings come first in Sections.
        /// </summary>
        public static ParamDef GetSpfVmWindowsTemplateParamDef(int numNicCards)
        {
            var templateParamDef = new ParamDef("SpfVmCloudWindowsVMTemplate", "Windows VM Template Configuration", null);
            var NetworkSettingsSection = new Section { Title = "Network Settings" };

            // A count of 0 still yields one NIC, so 0 gives "Network 1 Details" only, while 3
            // gives Network 1, 2 and 3. A negative count skips the loop and leaves the network
            // section with no categories.
            int numNic = (numNicCards == 0) ? 1 : numNicCards;
            for (int i = 1; i <= numNic; i++)
                NetworkSettingsSection.Categories.Add(GetSpfVmTemplateNetworkCategory(i));

            templateParamDef.Sections.Add(NetworkSettingsSection);

            var OSSettingsSection = new Section { Title = "Windows OS Customization" };
            OSSettingsSection.Categories.Add(GetSpfVmTemplateWindowsOSProfileCategory1());
            templateParamDef.Sections.Add(OSSettingsSection);

            return templateParamDef;
        }

        /// <summary>
        /// Has the same structure as the Windows builder, including the same 0-to-1 rule for NICs.
        /// Only the names, the section titles and the single SshKey OS parameter differ.
        /// </summary>
        public static ParamDef GetSpfVmLinuxTemplateParamDef(int numNicCards)
        {
            var templateParamDef = new ParamDef("SpfVmCloudLinuxVMTemplate", "Linux VM Template Configuration", null);
            var NetworkSettingsSection = new Section { Title = "Network, Storage and HotAdd Settings" };

            int numNic = (numNicCards == 0) ? 1 : numNicCards;
            for (int i = 1; i <= numNic; i++)
                NetworkSettingsSection.Categories.Add(GetSpfVmTemplateNetworkCategory(i));

            templateParamDef.Sections.Add(NetworkSettingsSection);

            var OSSettingsSection = new Section { Title = "Linux OS Customization" };
            OSSettingsSection.Categories.Add(GetSpfVmTemplateLinuxOSProfileCategory());
            templateParamDef.Sections.Add(OSSettingsSection);

            return templateParamDef;
        }

        /// <summary>
        /// Returns the NetworkName and SubnetName pair for one NIC. The index i is appended to both
        /// names and to the category name, so i = 2 gives "Network 2 Details", "NetworkName2" and
        /// "SubnetName2", which keeps the parameters distinct across NICs.
        /// </summary>
        private static Category GetSpfVmTemplateNetworkCategory(int i)
        {
            // Only the subnet parameter has DataSourceOptions. Passing i makes its refresh
            // parameter "NetworkName{i}", the Name of the parameter just above it in this
            // category, so each subnet list follows its own NIC's network. A key other than
            // "SubnetName" would throw here.
            var category = new Category
            {
                CategoryName = String.Format("Network {0} Details", i),
                Parameters =
                    {
                          new Parameter(true, null, null, null) { Name = String.Format("NetworkName{0}",i),
                              Label = "NetworkName",
                              Description = "Network switch name to which the created VM will be connected to",
                              Type = "Network",
                              IsConfigurable = false
                          },
                          new Parameter(false, null, null, null) { Name = String.Format("SubnetName{0}", i),
                              Label = "SubnetName",
                              Description = "Network subnet name to which the created VM will be connected to",
                              Type = "Option",
                              IsConfigurable = false,
                              DataSourceOptions = SpfDataSourceHelper.GetSpfDataSource("SubnetName", i)
                          }
                    }
            };

            return category;
        }
        /// <summary>
        /// AdminAccount has the default "administrator", and Password is typed SecureString.
        /// ProductKey is the only one of the three built with false as the first constructor
        /// argument, and it is marked not configurable.
        /// </summary>
        private static Category GetSpfVmTemplateWindowsOSProfileCategory1()
        {
            var windowsProfileCategory = new Category
            {
                CategoryName = "Windows OS Customization Settings 1",
                Parameters =
                {
                    new Parameter(true, null, null, null) { Name = "AdminAccount",
                        Label = "AdminAccount",
                        Description = "Specifies a admin user name.",
                        DefaultValue = "administrator",
                        Type = "String"
                    },
                    new Parameter(true, null, null, null) { Name = "Password",
                        Label = "Password",
                        Description = "Specifies a new OS administrator's password.",
                        Type = "SecureString"
                    },
                    new Parameter(false, null, null, null) { Name = "ProductKey",
                        Label = "ProductKey",
                        Description = "Specifies a product key.",
                        Type = "String",
                        IsConfigurable = false
                    }
                }
            };

            return windowsProfileCategory;
        }

        /// <summary>
        /// Holds a single SshKey parameter, built with false as the first constructor argument and
        /// marked not configurable.
        /// </summary>
        private static Category GetSpfVmTemplateLinuxOSProfileCategory()
        {
            var linuxProfileCategory = new Category
            {
                CategoryName = "Linux OS Customization Settings",
                Parameters =
                {
                    new Parameter(false, null, null, null) { Name = "SshKey",
                        Label = "SshKey",
                        Description = "Specifies SSHKey for Linux.",
                        Type = "String",
                        IsConfigurable = false
                    }
                }
            };

            return linuxProfileCategory;
        }

        /// <summary>
        /// Builds one section with one category, and no NIC count applies to it.
        /// </summary>
        public static ParamDef GetSpfNetworkTemplateParamDef()
        {
            var templateParamDef = new ParamDef("SpfNetworkTemplate", "Network Template Configuration", null);
            var NetworkSettingsSection = new Section { Title = "Spf Virtual Network Settings" };

            NetworkSettingsSection.Categories.Add(GetSpfNetworkTemplateBasicCategory());
            templateParamDef.Sections.Add(NetworkSettingsSection);
            return templateParamDef;
        }

        /// <summary>
        /// Unlike the other category builders, this one is public. All six parameters are built
        /// with true as the first constructor argument. Each is typed String except
        /// LogicalNetworkId, which is typed Option and gets no DataSourceOptions in this method.
        /// </summary>
        public static Category GetSpfNetworkTemplateBasicCategory()
        {
            var category = new Category
            {
                CategoryName = "Configure Network Settings",
                Parameters =
                    {
                          new Parameter(true, null, null, null) { Name = "Description",
                              Label = "Network Description",
                              Description = "Network Description",
                              Type = "String"
                          },
                          new Parameter(true, null, null, null) { Name = "LogicalNetworkId",
                              Label = "Logical Network",
                              Description = "Choose the Logical Network",
                              Type = "Option"
                          },
                          new Parameter(true, null, null, null) { Name = "SubnetName",
                              Label = "Subnet Name",
                              Description = "Subnet Name",
                              Type = "String"
                          },
                          new Parameter(true, null, null, null) { Name = "SubnetMask",
                              Label = "Subnet Mask",
                              Description = "Subnet Mask",
                              Type = "String"
                          },
                          new Parameter(true, null, null, null) { Name = "StartingIP",
                              Label = "Starting IP",
                              Description = "Starting IP",
                              Type = "String"
                          },
                          new Parameter(true, null, null, null) { Name = "NumIps",
                              Label = "Number of IP Address",
                              Description = "Number of IP Address",
                              Type = "String"
                          }
                    }
            };
            return category;
        }
    }

}
