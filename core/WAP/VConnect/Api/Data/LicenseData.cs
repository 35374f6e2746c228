/*
 * Holds a license record in the Licenses table, tied to a connection by the VSphereConnectionId
 * column. It keeps the edition, the expiration, and the total and used counts. It can be built
 * empty or filled from another ILicenseData. ToString gives a one-line summary.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Data.SqlTypes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("Licenses")]
    public class LicenseData : ILicenseData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int LicenseId { get; set; }
        public string Name { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string CostUnit { get; set; }
        public string EditionKey { get; set; }
        public bool IsValidLicenseKeySet { get; set; }
        public int Total { get; set; }
        public int Used { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string FileVersion { get; set; }
        public string Evaluation { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public int VSphereConnectionId { get; set; }

        public LicenseData()
        {
            // SQL Server's datetime type cannot hold DateTime's default year-1 value, so the stamp
            // starts at the smallest value that type accepts. DataMapper.Map runs after this in
            // the copying constructor and may replace it.
            LastUpdatedTime = SqlDateTime.MinValue.Value;
        }
        public LicenseData(ILicenseData data)
            : this()
        {
            DataMapper.Map(data, this);
        }

        public override string ToString()
        {
            // The result is wrapped in literal double quotes and lists only the id, name,
            // expiration, edition and the two counts.
            return string.Format("\"Id: {0}, Name:{1}, Expiration: {2}, Edition: {3}, Total: {4}, Used: {5}\"", LicenseId, Name, ExpirationDate, EditionKey, Total, Used);
        }
    }
}
