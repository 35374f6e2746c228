/*
 * Builds parameter definitions for AWS instance templates. Each public builder returns a new
 * ParamDef with one "AWS Instance Settings" section. That section holds a single "Basic" category
 * made by GetAwsVMTemplateBasicCategory, which is rebuilt on every call, so separate results never
 * share category or parameter objects.
 */
using SelbeLix.WAP.Common;
using System;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    class AwsParamDefHelper
    {
        /// <summary>
        /// Creates a definition with a single section holding only the Basic category; numNicCards
        /// plays no part in the result.
        /// </summary>
        public static ParamDef GetAwsVmWindowsTemplateParamDef(int numNicCards)
        {
            ParamDef paramDef = new ParamDef("AwsWindowsVMTemplate", "Windows VM Template Configuration", null);
            Section vhdSection = new Section { Title = "AWS Instance Settings" };
            vhdSection.Categories.Add(GetAwsVMTemplateBasicCategory());
            paramDef.Sections.Add(vhdSection);
            return paramDef;
        }

        /// <summary>
        /// Builds the same structure as the Windows builder, with identical name, label and section
        /// title.
        /// </summary>
        public static ParamDef GetAwsVmLinuxTemplateParamDef(int numNicCards)
        {
            ParamDef paramDef = new ParamDef("AwsWindowsVMTemplate", "Windows VM Template Configuration", null);
            Section vhdSection = new Section { Title = "AWS Instance Settings" };
            vhdSection.Categories.Add(GetAwsVMTemplateBasicCategory());
            paramDef.Sections.Add(vhdSection);
            return paramDef;
        }

        /// <summary>
        /// The Parameters initializer has no "new", so its two entries are added to the collection
        /// the Category already holds rather than assigned as a new one.
        /// </summary>
        public static global::SelbeLix.WAP.Common.Category GetAwsVMTemplateBasicCategory()
        {
            return new global::SelbeLix.WAP.Common.Category
            {
                CategoryName = "Basic",
                Parameters = 
                {
                    new Parameter(true,null,null,null)
                    {
                        // Only AmiId sets IsConfigurable to false; SubnetId keeps whatever default
                        // Parameter gives it, and the two also differ in the first constructor
                        // argument.
                        Name = "AmiId",
                        Label = "AMI Id",
                        Description = "Specifies Amazon Machine Key Id",
                        IsConfigurable = false,
                        Type = "String",
                    },
                    new Parameter(false,null,null,null)
                    {
                        Name = "SubnetId",
                        Label = "Subnet Id",
                        Description = "Specifies a Subnet Id.",
                        Type = "String",
                    }
                }
            };


        }
    }
}
