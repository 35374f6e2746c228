/*
 * Entity for one VM image entry in the VMImages table, described by location, publisher, offer,
 * SKU and version, with an Order integer and a database-generated Id. It can be built empty or
 * copied from any IVMImagesData.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("VMImages")]
    public class VMImagesData : IVMImagesData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string Location { get; set; }
        public string Publisher { get; set; }
        public string Offer { get; set; }
        public string Sku { get; set; }
        public string Version { get; set; }
        public int Order { get; set; }

        public VMImagesData() { }

        public VMImagesData(IVMImagesData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
