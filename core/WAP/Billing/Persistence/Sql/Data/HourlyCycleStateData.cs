/*
 * Maps one hourly processing window, StartHour to EndHour, for a service type and metered resource
 * name, under a generated long id. With no Table attribute, its table name follows the naming
 * convention.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class HourlyCycleStateData
    {
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public DateTime StartHour { get; set; }

        public DateTime EndHour { get; set; }

        public string ServiceType { get; set; }

        public string MeteredResourceName { get; set; }

        public HourlyCycleStateData()
        {
        }
    }
}
