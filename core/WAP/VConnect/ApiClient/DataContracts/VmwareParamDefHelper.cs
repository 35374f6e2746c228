/*
 * Builds the parameter definitions for three VMware templates: Windows VM, Linux VM and network.
 * Each public ParamDef builder creates a ParamDef and adds Sections in the order they are to
 * appear. Each Section is filled with Categories from private static builders, and each builder
 * returns a newly built Category of Parameter entries with name, label, description and type, plus
 * an OptionValues list for Option types. No state is kept between calls, because every builder
 * constructs new objects, so a caller can change a result without affecting later calls. The NIC
 * count passed to the VM builders decides how many per-network categories are built.
 */
using SelbeLix.WAP.Common;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// Has no fields and every member is static, so nothing is cached and the methods can be called
    /// in any order.
    /// </summary>
    internal class VmwareParamDefHelper
    {
        /// <summary>
        /// Builds three sections in order: network, storage and hot-add, then Windows customization
        /// part 1, then part 2. For numNicCards = 2 the first section holds Network 1 Details,
        /// Network 2 Details, Storage Details and Memory/CPU Hotplug Settings, four categories in
        /// all, and each later section holds one category.
        /// </summary>
        public static ParamDef GetVMWareWindowsTemplateParamDef(int numNicCards)
        {
            // Each of the three ParamDef builders passes its own distinct first string and null as
            // the third argument.
            ParamDef p = new ParamDef("VMwareWindowsVMTemplate", "Windows VM Template Configuration", null);

            // Categories are added through the Section's existing Categories collection, which is
            // never assigned here, so the code relies on the Section constructor to create it.
            Section section1 = new Section();
            section1.Title = "Network, Storage and HotAdd Settings";

            // Network Settings
            int iterations = (numNicCards == 0) ? 1 : numNicCards;

            // A NIC count of 0 still gives one network category. A negative count makes iterations
            // negative, so the loop runs zero times and no network category is added. Numbering
            // starts at 1 to match the suffix each network parameter carries.
            for (int i = 1; i <= iterations; i++)
            {
                // Each call appends i to the parameter names, for example NetworkName1 and
                // IpMode1, so the names stay unique across adapters in the same section.
                section1.Categories.Add(GetNetworkCategory(i));
            }

            // Storage Settings
            section1.Categories.Add(GetStorageCategory());

            // HotPlugging
            section1.Categories.Add(GetHotplugSettings());

            // Sections is used without being assigned, so the code relies on the ParamDef
            // constructor to create it.
            p.Sections.Add(section1);

            // Part 1 holds the administrator password, auto-logon, naming, SID, domain and
            // full-name parameters.
            Section section2 = new Section();
            section2.Title = "Windows OS Customization - Part 1";

            // OS Customization
            section2.Categories.Add(GetWindowsOSProfileCategory1());

            p.Sections.Add(section2);

            // Part 2 holds run-once commands, organization, time zone, licensing, product key and
            // workgroup parameters.
            Section section3 = new Section();
            section3.Title = "Windows OS Customization - Part 2";

            // OS Customization
            section3.Categories.Add(GetWindowsOSProfileCategory2());

            p.Sections.Add(section3);

            return p;
        }

        /// <summary>
        /// Builds the same first section as the Windows builder from the same helpers, then adds a
        /// single Linux customization section, giving two sections instead of three. A change to
        /// the network, storage or hot-add helpers therefore reaches both VM definitions.
        /// </summary>
        public static ParamDef GetVMWareLinuxTemplateParamDef(int numNicCards)
        {
            ParamDef p = new ParamDef("VMwareLinuxVMTemplate", "Linux VM Template Configuration", null);

            Section section1 = new Section();
            section1.Title = "Network, Storage and HotAdd Settings";

            // Network Settings
            int iterations = (numNicCards == 0) ? 1 : numNicCards;

            // Same rule as in the Windows builder: a count of 0 gives one network category and a
            // negative count gives none.
            for (int i = 1; i <= iterations; i++)
            {
                section1.Categories.Add(GetNetworkCategory(i));
            }

            // Storage Settings
            section1.Categories.Add(GetStorageCategory());

            // HotPlugging settings
            section1.Categories.Add(GetHotplugSettings());

            p.Sections.Add(section1);

            // Despite the name section3, this is the second and last section added to the Linux
            // definition.
            Section section3 = new Section();
            section3.Title = "Linux OS Customization";

            // OS Customization
            section3.Categories.Add(GetLinuxOSProfileCategory());

            p.Sections.Add(section3);

            return p;
        }

        /// <summary>
        /// All four parameter names end in i, while their labels stay fixed. For i = 2 the names
        /// are NetworkName2, NetworkAdapterType2, IpMode2 and IpPoolName2, but every label reads
        /// the same as for adapter 1. The first two parameters use Parameter(true) and the last two
        /// the parameterless constructor. IpPoolName is typed Option, but this method assigns it no
        /// OptionValues.
        /// </summary>
        static Category GetNetworkCategory(int i)
        {
            // Parameters = { ... } without new is a collection initializer, so each entry is added
            // to the Parameters collection the Category constructor already created.
            return new Category
            {
                CategoryName = string.Format("Network {0} Details", i),
                Parameters =
                {
                    new Parameter(true)
                    {
                        Name = string.Format("NetworkName{0}", i),
                        Label = "NetworkName",
                        Description = "Network switch name to which the created VM will be connected to",
                        Type = "Network",
                        IsConfigurable = false
                    },

                    new Parameter(true)
                    {
                        Name = string.Format("NetworkAdapterType{0}", i),
                        Label = "NetworkAdapterType",
                        Description = "Network Adapter Type Name. Network adapter choices depend on the version number and the guest operating system running on the virtual machine.",
                        Type = "Option",
                        OptionValues = GetNetworkAdaptorType(),
                        IsConfigurable = false
                    },

                    new Parameter
                    {
                        Name = string.Format("IpMode{0}", i),
                        Label = "IpMode",
                        Description = "Specifies the IP configuration mode. The valid values are UseDhcp and UseStaticIP. Default is UseDhcp.",
                        Type = "Option",
                        OptionValues = GetIpModes(),
                        IsConfigurable = false
                    },
                    
                    new Parameter
                    {
                        Name = string.Format("IpPoolName{0}", i),
                        Label = "IP Address Pool Name",
                        Description ="Applicable only when IpMode == UseStaticIP. Refers to the IP Address Pool configured in VConnect.",
                        Type = "Option",
                        IsConfigurable = false
                    }
                }
            };
        }

        /// <summary>
        /// Returns a new list with e1000 and Vmxnet3, passing the same string as both OptionValue
        /// arguments. Because the list is new on each call, every network category owns its own
        /// copy.
        /// </summary>
        static List<OptionValue> GetNetworkAdaptorType()
        {
            return new List<OptionValue>
            {
                new OptionValue("e1000","e1000"),
                new OptionValue("Vmxnet3","Vmxnet3")
            };
        }

        /// <summary>
        /// Returns UseDhcp, then UseStaticIP. IpMode's description names these values and
        /// IpPoolName's description refers to UseStaticIP, so renaming a value here would leave
        /// those descriptions out of step.
        /// </summary>
        static List<OptionValue> GetIpModes()
        {
            return new List<OptionValue>
            {
                new OptionValue("UseDhcp","UseDhcp"),
                new OptionValue("UseStaticIP","UseStaticIP"),
            };
        }

        /// <summary>
        /// The Add calls set the order Custom, Fixed, Prefix, Vm, which differs from the order the
        /// local strings are declared in. The Windows and Linux NamingScheme parameters both call
        /// this method, each gets its own list, and their descriptions explain the same four
        /// values.
        /// </summary>
        static List<OptionValue> GetNamingSchemes()
        {
            List<OptionValue> values = new List<OptionValue>();

            string custom="Custom";
            string prefix= "Prefix";
            string vm = "Vm";
            // fixed is a C# keyword, so it cannot be a plain identifier without an @ prefix.
            string fixed1="Fixed";

            values.Add(new OptionValue(custom, custom));
            values.Add(new OptionValue(fixed1, fixed1));
            values.Add(new OptionValue(prefix, prefix));
            values.Add(new OptionValue(vm, vm));

            return values;
        }

        /// <summary>
        /// Builds four storage parameters, all with Parameter(false) and IsConfigurable false:
        /// DiskStorageFormat as an Option, then ApplicationName, DataStoreCluster and DataStoreHint
        /// as strings.
        /// </summary>
        static Category GetStorageCategory()
        {
            Category c = new Category();

            c.CategoryName = "Storage Details";

            // This is the only parameter in the file that sets Validation.Required. The nested
            // initializer sets Required on the Validation object the constructor already created
            // instead of replacing that object.
            Parameter param1 = new Parameter(false)
            {
                Name = "DiskStorageFormat",
                Label = "Disk Storage Format",
                Description = "Specifies the storage format of the disks of the virtual machine. This parameter accepts Thin, Thick, and EagerZeroedThick values.",
                Type = "Option",
                IsConfigurable = false,
                Validation = { Required = true }
            };
            // The options are added to the existing OptionValues list instead of assigning a new
            // one, so this relies on the Parameter constructor to create that list. Only Thin and
            // Thick are added here.
            param1.OptionValues.Add(new OptionValue("Thin", "Thin"));
            param1.OptionValues.Add(new OptionValue("Thick", "Thick"));

            c.Parameters.Add(param1);

            // VC folders cannot have uppercase letters. so we will make this case insensitive
            c.Parameters.Add(
                new Parameter(false)
                {
                    Name = "ApplicationName",
                    Label = "Application Name",
                    Description = "Specifies the Application Folder name in which the Virtual Machine will be placed. All characters will be converted to small case characters.",
                    Type = "String",
                    IsConfigurable = false
                }
            );

            c.Parameters.Add(
                new Parameter(false)
                {
                    Name = "DataStoreCluster",
                    Label = "DataStoreCluster",
                    Description = "Specifies the Datastore Cluster in which the Virtual Machine will be placed.",
                    Type = "String",
                    IsConfigurable = false
                }
            );

            // DataStoreHint is a free string. This method only describes the empty case; it does
            // not choose a data store.
            c.Parameters.Add(
                new Parameter(false)
                {
                    Name = "DataStoreHint",
                    Label = "DataStoreHint",
                    Description = "Leave it empty to choose the first available Data Store with capacity",
                    Type = "String",
                    IsConfigurable = false
                }
            );


            return c;
        }

        /// <summary>
        /// Returns one category with a single Boolean parameter that turns memory and CPU hot add
        /// on or off together, with no separate switch for each.
        /// </summary>
        static Category GetHotplugSettings()
        {
            return new Category
            {
                CategoryName = "Memory/CPU Hotplug Settings",
               
                Parameters =
                {
                    new Parameter(false)
                    {
                        Name = "IsEnableMemoryCpuHotAdd",
                        Label = "Enable Memory/CPU Hot Add",
                        Description = "Supports adding Memory and Cpu when VM is powered on",
                        Type = "Boolean",
                        IsConfigurable = false
                    }
                }
            };

        }
        

        /// <summary>
        /// Builds the first Windows customization category with nine parameters. AdminPassword and
        /// DomainPassword are typed SecureString. ChangeSid's default is the text "true", so
        /// Boolean defaults are stored as strings, as the Linux flags' "false" defaults are too.
        /// </summary>
        static Category GetWindowsOSProfileCategory1()
        {
            return new Category
            {
                CategoryName = "Windows OS Customization Settings 1",
                Parameters =
                {
                    new Parameter(true)
                    {
                        // AdminPassword is the only parameter in this category built with
                        // Parameter(true), and the only one that leaves IsConfigurable at the
                        // constructor's value.
                        Name = "AdminPassword",
                        Label = "AdminPassword",
                        Description = "Specifies a new OS administrator's password.",
                        Type = "SecureString",
                    },

                    new Parameter(false)
                    {
                        Name = "AutoLogonCount",
                        Label = "AutoLogonCount",
                        Description = "Specifies the number of times the virtual machine automatically logs in as administrator without prompting for user credentials. The valid values are in the range between 0 and Int32.MaxValue. Specifying 0 disables auto log-on.",
                        Type = "Number",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "NamingScheme",
                        Label = "NamingScheme",
                        Description = "Specifies the naming scheme for the virtual machine. \nCustom – The name is generated by external Application. \nFixed - The name is fixed and has to be provided in Naming Prefix. \nPrefix – A unique name will be generated by concatenating Naming Prefix with a number.\n Vm - The name is virtual machine entity name. A number is appended, if necessary, to make it unique.",
                        Type = "Option",
                        OptionValues = GetNamingSchemes(),
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "NamingPrefix",
                        Label = "NamingPrefix",
                        Description = "Specifies the computer full name of the virtual machine as per the naming scheme.\nIf Fixed - it indicates the name of the virtual machine.\nIf Prefix - it indicates the prefix to which a unique number is appended.\nIf Custom - it is an optional argument that is passed to the utility for this IP address.",
                        Type = "String",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "ChangeSid",
                        Label = "ChangeSid",
                        DefaultValue = "true",
                        Description = "Indicates that the customization should modify the system security identifier (SID).",
                        Type = "Boolean",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "Domain",
                        Label = "Domain",
                        Description = "Specifies a domain name.",
                        Type = "String",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "DomainUsername",
                        Label = "DomainUsername",
                        Description = "Specifies the user name you want to use for domain authentication.",
                        Type = "String",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "DomainPassword",
                        Label = "DomainPassword",
                        Description = "Specifies the user name you want to use for domain authentication.",
                        Type = "SecureString",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "FullName",
                        Label = "FullName",
                        Description = "Specifies the administrator's full name.",
                        Type = "String",
                        IsConfigurable = false
                    }
                }
            };
        }

        /// <summary>
        /// Builds the second Windows customization category. Its name lacks the trailing 1 that
        /// part 1 carries, so the two category names still differ. Most parameters are added
        /// inline, but LicenseMode is built separately so its options can be appended one by one.
        /// </summary>
        static Category GetWindowsOSProfileCategory2()
        {
            Category c = new Category
            {
                CategoryName = "Windows OS Customization Settings",
            };

            c.Parameters.Add(
                new Parameter(false)
                {
                    Name = "GuiRunOnce",
                    Label = "RunOnce Commands",
                    Description = "Specifies a list of commands. These commands run when a user logs in for the first time after the customization completes.",
                    Type = "StringArray",
                    IsConfigurable = false
                }
            );

            // OrgName, OSTimeZone and WorkgroupName do not set IsConfigurable. OrgName and
            // OSTimeZone use Parameter(true) and WorkgroupName uses Parameter(false).
            c.Parameters.Add(
                new Parameter(true)
                {
                    Name = "OrgName",
                    Label = "OrgName",
                    Description = "Organization Name",
                    Type = "String",
                }
            );


            // GetTimeZones builds a new list on each call, so this parameter owns its own copy of
            // the time zone options.
            c.Parameters.Add(
                new Parameter(true)
                {
                    Name = "OSTimeZone",
                    Label = "OSTimeZone",
                    Description = "Operating System TimeZone",
                    Type = "Option",
                    OptionValues = GetTimeZones()
                }
            );

            // Typed String, not Number. Its description ties it to LicenseMode's Perserver option,
            // defined next, but nothing in this method enforces that link.
            c.Parameters.Add(
                new Parameter(false)
                {
                    Name = "LicenseMaxConnections",
                    Label = "LicenseMaxConnections",
                    Description = "Specifies the maximum connections for server license mode. Use this parameter only if the LicenseMode parameter is set to Perserver.",
                    Type = "String",
                    IsConfigurable = false
                }
            );

            // The three options are appended to the list the constructor created, in the order
            // Notspecified, Perseat, Perserver.
            Parameter param1 = new Parameter(false)
            {
                Name = "LicenseMode",
                Label = "LicenseMode",
                Description = "Specifies the license mode of the Windows 2000/2003 guest operating system. The valid values are Perseat, Perserver, and Notspecified. If Perserver is set, use the LicenseMaxConnection parameter to define the maximum number of connections.",
                Type = "Option",
                IsConfigurable = false
            };
            param1.OptionValues.Add(new OptionValue("Notspecified", "Notspecified"));
            param1.OptionValues.Add(new OptionValue("Perseat", "Perseat"));
            param1.OptionValues.Add(new OptionValue("Perserver", "Perserver"));

            c.Parameters.Add(param1);

            // The product key is typed SecureString, as the password parameters are.
            c.Parameters.Add(
                new Parameter(false)
                {
                    Name = "ProductKey",
                    Label = "ProductKey",
                    Description = "Specifies the MS product key. If the guest OS version is earlier than Vista, this parameter is required in order to make the customization unattended. For Vista or later, the OS customization is unattended no matter if the ProductKey parameter is set.",
                    Type = "SecureString",
                    IsConfigurable = false
                }
            );

            c.Parameters.Add(
                new Parameter(false)
                {
                    Name = "WorkgroupName",
                    Label = "WorkgroupName",
                    Description = "Workgroup of the VM",
                    Type = "String",
                }
            );

            return c;

        }

        /// <summary>
        /// Builds the Linux customization category with seven parameters, all using
        /// Parameter(false) and IsConfigurable false. Domain is a StringArray here but a String in
        /// Windows part 1, so a parameter with the same name has a different type in the two
        /// templates.
        /// </summary>
        static Category GetLinuxOSProfileCategory()
        {
            return new Category
            {
                CategoryName = "Linux OS Customization Settings",
                Parameters =
                {
                    new Parameter(false)
                    {
                        // Both Boolean flags default to the text "false". By their descriptions,
                        // IsConfigureNetwork covers the case where customization is skipped but
                        // the network is still configured.
                        Name = "IsSkipCustomization",
                        Label = "IsSkipCustomization",
                        DefaultValue = "false",
                        Description = "Select if you do not want OS customizations done. This will be useful for some Operating systems that VMware doesn't support customization by default.",
                        Type = "Boolean",
                        IsConfigurable = false
                    },

                     new Parameter(false)
                    {
                        Name = "IsConfigureNetwork",
                        Label = "IsConfigureNetwork",
                        DefaultValue = "false",
                        Description = "Select if you do not want OS customizations done but configure network. This will support Network configuration for the Operating systems that VMware doesn't support customization by default.",
                        Type = "Boolean",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "Domain",
                        Label = "Domain",
                        Description = "Specify a domain name.",
                        Type = "StringArray",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "DnsServer",
                        Label = "DnsServer",
                        Description = "Specifies the DNS server settings.",
                        Type = "StringArray",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "DnsSuffix",
                        Label = "DnsSuffix",
                        Description = "Specifies the DNS suffix settings.",
                        Type = "StringArray",
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "NamingScheme",
                        Label = "NamingScheme",
                        Description = "Specifies the naming scheme for the virtual machine. \nCustom – The name is generated by external Application. \nFixed - The name is fixed and has to be provided in Naming Prefix. \nPrefix – A unique name will be generated by concatenating Naming Prefix with a number.\n Vm - The name is virtual machine entity name. A number is appended, if necessary, to make it unique.",
                        Type = "Option",
                        OptionValues = GetNamingSchemes(),
                        IsConfigurable = false
                    },

                    new Parameter(false)
                    {
                        Name = "NamingPrefix",
                        Label = "NamingPrefix",
                        Description = "Specifies the computer full name of the virtual machine as per the naming scheme.\nIf Fixed - it indicates the name of the virtual machine.\nIf Prefix - it indicates the prefix to which a unique number is appended.\nIf Custom - it is an optional argument that is passed to the utility for this IP address.",
                        Type = "String",
                        IsConfigurable = false
                    },
                }
            };
        }
        /// <summary>
        /// Public, unlike most builders here, and returns a new list of 73 entries on each call.
        /// </summary>
        public static List<OptionValue> GetTimeZones()
        {
            // The first argument is a zero-padded three-digit string, the codes rise with gaps
            // between them, and each is paired with a readable name. Keeping the codes as strings
            // preserves leading zeros such as 000 that an integer would drop.
            return new List<OptionValue>
            {
                new OptionValue("000","Int'l Dateline"),
                new OptionValue("001","Samoa"),
                new OptionValue("002","Hawaii"),
                new OptionValue("003","Alaskan"),
                new OptionValue("004","Pacific"),
                new OptionValue("010","Mountain (U.S. and Canada)"),
                new OptionValue("015","U.S. Mountain: Arizona"),
                new OptionValue("020","Central (U.S. and Canada)"),
                new OptionValue("025","Canada Central"),
                new OptionValue("030","Mexico"),
                new OptionValue("033","Central America"),
                new OptionValue("035","Eastern (U.S. and Canada)"),
                new OptionValue("040","U.S. Eastern: Indiana (East)"),
                new OptionValue("045","S.A. Pacific"),
                new OptionValue("050","Atlantic (Canada)"),
                new OptionValue("055","S.A. Western"),
                new OptionValue("056","Pacific S.A."),
                new OptionValue("060","Newfoundland"),
                new OptionValue("065","E. South America"),
                new OptionValue("070","S.A. Eastern"),
                new OptionValue("073","Greenland"),
                new OptionValue("075","Mid-Atlantic"),
                new OptionValue("080","Azores"),
                new OptionValue("083","Cape Verde Islands"),
                new OptionValue("085","GMT (Greenwich Mean Time)"),
                new OptionValue("090","GMT Greenwich"),
                new OptionValue("095","Central Europe"),
                new OptionValue("100","Central European"),
                new OptionValue("105","Romance"),
                new OptionValue("110","W. Europe"),
                new OptionValue("113","W. Central Africa"),
                new OptionValue("115","E. Europe"),
                new OptionValue("120","Egypt"),
                new OptionValue("125","EET (Helsinki, Riga, Tallinn)"),
                new OptionValue("130","EET (Athens, Istanbul, Minsk)"),
                new OptionValue("135","Israel: Jerusalem"),
                new OptionValue("140","S. Africa: Harare, Pretoria"),
                new OptionValue("145","Russian"),
                new OptionValue("150","Arab"),
                new OptionValue("155","E. Africa"),
                new OptionValue("160","Iran"),
                new OptionValue("165","Arabian"),
                new OptionValue("170","Caucasus Pacific (U.S. and Canada)"),
                new OptionValue("175","Afghanistan"),
                new OptionValue("180","Russia Yekaterinburg"),
                new OptionValue("185","W. Asia"),
                new OptionValue("190","India"),
                new OptionValue("193","Nepal"),
                new OptionValue("195","Central Asia"),
                new OptionValue("200","Sri Lanka"),
                new OptionValue("201","N. Central Asia"),
                new OptionValue("203","Myanmar: Rangoon"),
                new OptionValue("205","S.E. Asia"),
                new OptionValue("207","N. Asia"),
                new OptionValue("210","China"),
                new OptionValue("215","Singapore"),
                new OptionValue("220","Taipei"),
                new OptionValue("225","W. Australia"),
                new OptionValue("227","N. Asia East"),
                new OptionValue("230","Korea: Seoul"),
                new OptionValue("235","Tokyo"),
                new OptionValue("240","Sakha Yakutsk"),
                new OptionValue("245","A.U.S. Central: Darwin"),
                new OptionValue("250","Central Australia"),
                new OptionValue("255","A.U.S. Eastern"),
                new OptionValue("260","E. Australia"),
                new OptionValue("265","Tasmania"),
                new OptionValue("270","Vladivostok"),
                new OptionValue("275","W. Pacific"),
                new OptionValue("280","Central Pacific"),
                new OptionValue("285","Fiji"),
                new OptionValue("290","New Zealand"),
                new OptionValue("300","Tonga"),
            };
        }

        /// <summary>
        /// Builds three text parameters: VMTemplateName, VMTemplateLabel and VMTemplateDescription.
        /// Each passes true and its own prompt message to the constructor, and none sets
        /// IsConfigurable.
        /// </summary>
        static Category GetVMWareTemplateCategory()
        {
            return new Category
            {
                CategoryName = "VM Template Details",
                Parameters =
                {
                    new Parameter(true, "Please provide a valid template name")
                    {
                        Name = "VMTemplateName",
                        Label = "Name",
                        Description = "Same name as a VMTemplate available in vCenter",
                        Type = "String",

                    },

                    new Parameter(true, "Please provide a valid template label")
                    {
                        Name = "VMTemplateLabel",
                        Label = "Label",
                        Description = "Friendly name to display users",
                        Type = "String",

                    },

                    new Parameter(true, "Please provide a valid template description")
                    {
                        Name = "VMTemplateDescription",
                        Label = "Description",
                        Description = "Short description of the template",
                        Type = "String",

                    }

                }
            };
        }

        /// <summary>
        /// Builds a definition with one section holding one category. It takes no NIC count and
        /// uses none of the VM template helpers.
        /// </summary>
        public static ParamDef GetVMWareNetworkTemplateParamDef()
        {
            // The first string differs from the VM builders' strings in casing as well as wording,
            // VMWare rather than VMware.
            ParamDef p = new ParamDef("VMWareNetworkTemplate", "Network Template Configuration", null);

            Section section1 = new Section();
            section1.Title = "VMWare Virtual Network Settings";

            // Network Settings
            section1.Categories.Add(GetVMWareNetworkTemplateBasicCategory());

            p.Sections.Add(section1);

            return p;
        }

        /// <summary>
        /// Public, so the category can be used without the ParamDef. VirtualSwitchName is typed
        /// Option but no OptionValues are set here. NumPorts holds a count but is typed String, and
        /// no numeric check is declared for it.
        /// </summary>
        public static Category GetVMWareNetworkTemplateBasicCategory()
        {
            return new Category
            {
                CategoryName = "Basic",
                Parameters =
                {
                    new Parameter(true)
                    {
                        Name = "VirtualSwitchName",
                        Label = "Distributed Virtual Switch",
                        Description = "Distributed Virtual Switch",
                        Type = "Option",
                    },

                    new Parameter(true)
                    {
                        Name = "NumPorts",
                        Label = "Number of Ports",
                        Description = "Specify the Number of Ports",
                        Type = "String",

                    }

                }
            };
        }
    }
}
