/*
 * Entity row for a workflow operation, keyed by a generated WorkFlowOperationId together with
 * OperationName, which is the text form of the Operation enum. It also holds a display name, a
 * callback API and state flags.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.Workflows
{
    [Table("WorkFlowOperations")]
    public class WorkFlowOperation
    {

        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long WorkFlowOperationId { get; set; }
        public WorkFlowOperationsEnum Operation { get; set; }

        [Key]
        [Column(Order = 1)]
        [Required]
        [MaxLength(256)]
        public string OperationName
        {
            get
            {
                // Always derived from the enum, so the stored name matches the current value of
                // Operation.
                return Operation.ToString();
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                // Text that does not parse as a WorkFlowOperationsEnum value leaves Operation
                // unchanged, so the getter keeps returning the earlier name.
                if (Enum.TryParse(value, out WorkFlowOperationsEnum operation) && Operation != operation)
                {
                    Operation = operation;
                }
            }
        }

        [MaxLength(256)]
        public string OperationDisplayName { get; set; }
        public string CallBackAPI { get; set; }
        public bool IsUserDefinedOperation { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }

        [Timestamp]
        public byte[] RowVersion { get; set; }



        public WorkFlowOperation()
        {
            CreatedDate = DateTime.UtcNow;
            // Uses the smallest value that SQL Server's datetime type accepts, since
            // DateTime.MinValue lies outside that range.
            UpdatedDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }




    }
}
