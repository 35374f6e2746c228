/*
 * Describes a role by id, name and description, can be copied from any IRoleInfo through
 * DataMapper, and tells whether its name is one of the three built-in role names.
 */
using SelbeLix.Operations.Common;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{
    public class RoleInfo : IRoleInfo
    {
        public const string OwnerRole = "Owner";
        public const string ContributorRole = "Contributor";
        public const string ReaderRole = "Reader";
        

        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
		
        public RoleInfo() { }

        public RoleInfo(IRoleInfo data) : this()
        {
            DataMapper.Map(data,this);
        }

        /// <summary>
        /// The comparison is ordinal and ignores case, so a role named "owner" counts as the
        /// default owner; a null Name gives false for all three checks.
        /// </summary>
        public bool IsDefaultOwnerRole { get{ return OwnerRole.Equals(Name, StringComparison.OrdinalIgnoreCase); } }
        public bool IsDefaultContributorRole { get { return ContributorRole.Equals(Name, StringComparison.OrdinalIgnoreCase); } }
        public bool IsDefaultReaderRole { get { return ReaderRole.Equals(Name, StringComparison.OrdinalIgnoreCase); } }
        
    }
}
