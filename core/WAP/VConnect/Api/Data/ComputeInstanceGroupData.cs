/*
 * Entity for a compute instance group, keyed by its Name, with created and updated times. It can
 * be built empty or from any IComputeInstanceGroupData.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("ComputeInstanceGroups")]
    public class ComputeInstanceGroupData : IComputeInstanceGroupData
    {
        [Key, Required]
        public string Name { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime UpdatedDate { get; set; }

        public ComputeInstanceGroupData()
        {
            // Both times default to SqlDateTime.MinValue, so an unset date still fits SQL Server's
            // datetime column.
            CreatedDate = SqlDateTime.MinValue.Value; 
            UpdatedDate = SqlDateTime.MinValue.Value;
        }

        public ComputeInstanceGroupData(IComputeInstanceGroupData data) : this()
        {
            DataMapper.Map(data, this);
        }

        public override string ToString()
        {
            // The name is wrapped in literal quotes, e.g. "Name: Default".
            return string.Format("\"Name: {0}\"", Name);
        }
    }
}
