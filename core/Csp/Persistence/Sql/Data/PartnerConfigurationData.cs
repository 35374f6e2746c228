using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.Csp.Persistence.Sql.Data
{
    /// <summary>
    /// Maps to Csp.PartnerConfiguration. Each row holds one partner's endpoints, credentials,
    /// market and price margins, linked by PartnerId.
    /// </summary>
    [Table("PartnerConfiguration", Schema = "Csp")]
    public class PartnerConfigurationData
        {
        #region Entity Framework Properties
        /// <summary>
        /// Primary Key for the database entry of the partner configuration
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Foreign key of the partner this configuration belongs to
        /// </summary>
        public int PartnerId { get; set; }

        /// <summary>
        /// Authentication type it includes delegated authentication or app only token
        /// </summary>
        [MaxLength(10)]
        public string AuthenticationType { get; set; }

        /// <summary>
        /// The Partner Service API endpoint.
        /// </summary>
        public string PartnerServiceApiEndpoint { get; set; }

        /// <summary>
        /// Authentication Authority Endpoint used to get the token.
        /// </summary>
        public string AuthenticationAuthorityEndpoint { get; set; }

        /// <summary>
        /// Azure AD graph api endpoint to create customers, this value is constant "https://graph.windows.net".
        /// </summary>
        public string AzureActiveDirectoryGraphApiEndpoint { get; set; }

        /// <summary>
        /// Application User authentication Application id, used to identify the Azure AD parntner application.
        /// </summary>
        public string AppUserAuthApplicationId { get; set; }

        /// <summary>
        /// Application User authentication Application Common Domain name.
        /// </summary>
        public string CommonDomain { get; set; }

        /// <summary>
        /// Application Resource URL
        /// </summary>
        public string ResourceUrl { get; set; }

        /// <summary>
        /// Application authentication APP redirect URL
        /// </summary>
        public string RedirectUrl { get; set; }

        /// <summary>
        /// Azure AD user credentials username.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// AD user credentials password.
        /// </summary>
        public string SecurePassword { get; set; }

        /// <summary>
        /// Market of the reseller
        /// </summary>
        public string ResellerMarket { get; set; }

        /// <summary>
        /// Contains the margin to be applied on the License offer
        /// </summary>
        public decimal LicenseOfferPriceMargin { get; set; }

        /// <summary>
        /// Contains the margin to be applied on the usage offers
        /// </summary>
        public decimal UsageOfferPriceMargin { get; set; }

        /// <summary>
        /// PartnerId must match an existing Partners row. This is the dependent side of
        /// PartnerData.PartnerConfigurations.
        /// </summary>
        [ForeignKey("PartnerId")]
        public virtual PartnerData PartnerData { get; set; }
        #endregion
        }
}
