/*
 * Maps a named payment gateway connection to the PaymentGatewayConnections table. Each row records
 * which gateway implementation type and assembly path to use, along with a disabled flag and audit
 * fields. Extra settings live in the inherited JSON custom properties column.
 */
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Operations.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace SelbeLix.Payment.Persistence.Sql.Data
{
    [Table("PaymentGatewayConnections", Schema = "Payment")]
    public class PaymentGatewayConnectionData : DataWithCustomPropertiesBase, IPaymentGatewayConnectionData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The unique IX_Name index allows each connection name only once.
        /// </summary>
        [Index("IX_Name", IsUnique = true)]
        [Required, MaxLength(128)]
        public string Name { get; set; }

        [Required, MaxLength(500)]
        public string PaymentGatewayImplTypeName { get; set; }

        [Required, MaxLength(1000)]
        public string PaymentGatewayAssemblyPath { get; set; }
        
        public bool IsDisabled { get; set; }

        [Required, MaxLength(400)]
        public string CreatedBy { get; set; }

        [Required]
        public DateTime? Created {get; set;}
        
        [Required, MaxLength(400)]
        public string LastUpdatedBy { get; set; }

        [Required]
        public DateTime? LastUpdated { get; set; }

        public PaymentGatewayConnectionData() : base(){ }

        /// <summary>
        /// Built from the contract type, the entity takes its mapped columns through DataMapper.Map
        /// and stores the text form of what GetInputProperties returns for
        /// IPaymentGatewayConnection as its custom properties JSON.
        /// </summary>
        public PaymentGatewayConnectionData(IPaymentGatewayConnection data)
        {
            DataMapper.Map(data, this);
            var jsonParams = DataMapper.GetInputProperties(data, typeof(IPaymentGatewayConnection));
            CustomPropertiesString = jsonParams.ToString();

        }

        /// <summary>
        /// This overload only calls DataMapper.Map and does not assign CustomPropertiesString
        /// itself.
        /// </summary>
        public PaymentGatewayConnectionData(IPaymentGatewayConnectionData data)
        {
            DataMapper.Map(data, this);
        }

        public void Map(System.Collections.Generic.Dictionary<string, string> paramValues)
        {
            DataMapper.FillProperties(this, paramValues);
        }

       
    }
}
