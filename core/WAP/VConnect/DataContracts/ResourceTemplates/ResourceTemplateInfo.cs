/*
 * Describes a stored resource template, plus two smaller ways to refer to one.
 * ResourceTemplateInfo holds the template's fields and string forms of its scope and type enums.
 * It also has lowercase id, name and displayName properties and a fixed Type, all derived from its
 * other values. Its copy constructor maps another IResourceTemplateInfo onto it.
 * ResourceTemplateBasicInfo keeps only the id and display name, and ResourceTemplateRef keeps only
 * the id.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTemplateInfo : IResourceTemplateInfo
    {
        public long Id { get; set; }

        public string Name { get; set; }


        public string ResourceTemplateJson { get; set; }


        public ResourceTemplateScopeType Scope { get; set; }

        /// <summary>
        /// The setter parses case-sensitively by enum name or numeric text. Null, empty or
        /// unparsable input leaves Scope unchanged instead of throwing.
        /// </summary>
        public string ScopeString
        {
            get
            {
                return Scope.ToString();
            }
            set
            {
                ResourceTemplateScopeType scope;
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out scope))
                {
                    Scope = scope;
                }
            }
        }

        public string ScopeId { get; set; }

        public bool IsDisabled { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? CreatedDateTime { get; set; }

        public DateTime? UpdatedDateTime { get; set; }

        /// <summary>
        /// These read-only values are derived from Id and Name. For example, Id 42 gives id "42",
        /// and name and displayName both echo Name.
        /// </summary>
        public string id { get { return Id.ToString(); } }

        public string name { get { return Name; } }

        public string displayName { get { return Name; } }

        public string Type { get { return "VConnectResourceTemplate"; } }

        public ResourceTemplateType TemplateType { get; set; }

        /// <summary>
        /// Follows the same rule as ScopeString: invalid or empty text keeps the current
        /// TemplateType.
        /// </summary>
        public string TemplateTypeString
        {
            get
            {
                return TemplateType.ToString();
            }
            set
            {
                ResourceTemplateType type;
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out type))
                {
                    TemplateType = type;
                }
            }
        }

        public ResourceTemplateInfo()
        {

        }

        /// <summary>
        /// Copies matching members from input through DataMapper.
        /// </summary>
        public ResourceTemplateInfo(IResourceTemplateInfo input)
        {
            DataMapper.Map(input, this);
        }
    }
}

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTemplateBasicInfo
    {
        /// <summary>Recorded as the creator of imported templates.</summary>
        public const string OriginDefault = "Default";
        /// <summary>The name of an imported template whose JSON carries none (not a manifest).</summary>
        public const string NewResourceTemplateName = "New Resource Template";

        public long ResourceTemplateId { get; set; }
        public string DisplayName { get; set; }

        public ResourceTemplateBasicInfo()
        {
            
        }

        /// <summary>
        /// data must be non-null; its Id and Name become ResourceTemplateId and DisplayName.
        /// </summary>
        public ResourceTemplateBasicInfo(IResourceTemplateInfo data)
        {
            ResourceTemplateId = data.Id;
            DisplayName = data.Name;
        }
    }

    public class ResourceTemplateRef
    {
        public long ResourceTemplateId { get; set; }
    }
}
