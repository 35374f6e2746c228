/*
 * Maps a role to the Roles table. The index on Name is not unique, so several roles may share a
 * name. RowVersion is a timestamp column that the database changes on every insert or update,
 * which lets concurrent edits be detected.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.VConnect.DataContracts.Roles;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles
{
    /// <summary>
    /// Data reference purpose only.
    /// </summary>
    [Table("Roles")]
    public class RoleData : IRoleInfo
    {
        /// <summary>
        /// The database assigns Id on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Human readable name of the role.
        /// </summary>
        [MaxLength(256)]
        [Index("IX_RoleName", IsUnique=false)]
        public string Name { get; set; }
        
        /// <summary>
        /// Optional description of the role.
        /// </summary>
        public string Description { get; set; }

         /// <summary>
        /// Row version is updated everytime a new role data is inserted/updated.
        /// It is used for concurrency check.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
