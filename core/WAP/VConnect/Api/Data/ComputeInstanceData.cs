/*
 * Entity for a named compute size in the ComputeInstances table, holding its category, CPU cores
 * and memory and whether it is enabled and user defined. The MemoryMB setter keeps memory at a
 * multiple of 4.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("ComputeInstances")]
    public class ComputeInstanceData: IComputeInstanceData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Required]
        public string Category { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public int CPUCores { get; set; }

        private long _memoryMB;
        public long MemoryMB
        {
            get
            {
                return _memoryMB;
            }
            set
            {
                _memoryMB = value;
                // Rounds up to the next multiple of 4: 1023 leaves a remainder of 3 and becomes
                // 1024, while 1024 stays as it is. C# keeps the sign of the remainder, so -3
                // becomes -3 + 7 = 4.
                if (_memoryMB % 4 != 0)
                {
                    _memoryMB = _memoryMB + (4 - (_memoryMB % 4));
                }
            }
        }

        public string ComputeInstanceGroup { get; set; }

        public bool IsEnabled { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime UpdatedDate { get; set; }
        public bool IsUserDefined { get; set; }

        public ComputeInstanceData() {
            CreatedDate = SqlDateTime.MinValue.Value;
            UpdatedDate = SqlDateTime.MinValue.Value;
        }

        public ComputeInstanceData(IComputeInstanceData data) : this()
        {
            DataMapper.Map(data, this);
        }

        public override string ToString()
        {
            // The output is wrapped in literal double quotes, e.g. "Id: 3, Name: Small, Cpu Cores:
            // 2, Memory MB: 4096".
            return string.Format("\"Id: {0}, Name: {1}, Cpu Cores: {2}, Memory MB: {3}\"",Id, Name, CPUCores, MemoryMB);
        }
    }
}
