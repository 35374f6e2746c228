/*
 * Builds parameter definitions for OpenStack VM templates. The Windows and Linux builders differ
 * only in the ParamDef name and label. Each creates one "OpenStack Instance Settings" section
 * holding the Basic category from GetOpenStackVMTemplateBasicCategory, which is rebuilt on every
 * call. The numNicCards argument is not read by either builder.
 */
using SelbeLix.WAP.Common;
using System;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    class OpenStackParamDefHelper
    {
        public static ParamDef GetOpenStackVmWindowsTemplateParamDef(int numNicCards)
        {
            ParamDef paramDef = new ParamDef("OpenStackWindowsVMTemplate", "Windows VM Template Configuration", null);
            Section vhdSection = new Section { Title = "OpenStack Instance Settings" };
            vhdSection.Categories.Add(GetOpenStackVMTemplateBasicCategory());
            paramDef.Sections.Add(vhdSection);
            return paramDef;
        }

        public static ParamDef GetOpenStackVmLinuxTemplateParamDef(int numNicCards)
        {
            ParamDef paramDef = new ParamDef("OpenStackLinuxVMTemplate", "Linux VM Template Configuration", null);
            Section vhdSection = new Section { Title = "OpenStack Instance Settings" };
            vhdSection.Categories.Add(GetOpenStackVMTemplateBasicCategory());
            paramDef.Sections.Add(vhdSection);
            return paramDef;
        }

        /// <summary>
        /// Returns a Basic category with one parameter, NetworkName, whose Type is "Network" and
        /// whose IsConfigurable is false. The initializer adds it to the category's existing
        /// Parameters collection.
        /// </summary>
        public static global::SelbeLix.WAP.Common.Category GetOpenStackVMTemplateBasicCategory()
        {
            return new global::SelbeLix.WAP.Common.Category
            {
                CategoryName = "Basic",
                Parameters = 
                {
                    new Parameter(true,null,null,null)
                    {
                        Name = "NetworkName",
                        Label = "Network Name",
                        Description = "Specifies Network Name",
                        IsConfigurable = false,
                        Type = "Network",
                    }
                },
            };
        }
    }
}
