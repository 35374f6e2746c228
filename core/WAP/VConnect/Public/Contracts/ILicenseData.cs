namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;

    /// <summary>
    /// Represents the licenses for a connection.
    /// </summary>
    public interface ILicenseData
    {
        /// <summary>
        /// Gets or sets the cost unit.
        /// </summary>
        string CostUnit { get; set; }

        /// <summary>
        /// Gets or sets the edition key.
        /// </summary>
        string EditionKey { get; set; }

        /// <summary>
        /// Gets or sets the evaluation.
        /// </summary>
        string Evaluation { get; set; }

        /// <summary>
        /// Gets or sets the expiration date.
        /// </summary>
        DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets the file version.
        /// </summary>
        string FileVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether LicenseSet.
        /// </summary>
        bool IsValidLicenseKeySet { get; set; }

        /// <summary>
        /// Gets or sets the last updated time.
        /// </summary>
        DateTime LastUpdatedTime { get; set; }

        /// <summary>
        /// Gets or sets the unique id of the license.
        /// </summary>
        int LicenseId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the product version.
        /// </summary>
        string ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets the total.
        /// </summary>
        int Total { get; set; }

        /// <summary>
        /// Gets or sets the used.
        /// </summary>
        int Used { get; set; }

        /// <summary>
        /// Gets or sets the vsphere connection id.
        /// </summary>
        int VSphereConnectionId { get; set; }

        /// <summary>
        /// Convert this type to string.
        /// </summary>
        /// <returns>String.</returns>
        string ToString();
    }
}
