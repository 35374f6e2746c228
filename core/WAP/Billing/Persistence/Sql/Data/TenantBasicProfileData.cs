/*
 * Maps the TenantBasicProfiles table, one row per tenant keyed by a unique UserId. Each row holds
 * a required billing contact and address and an optional shipping contact and address. Billing and
 * shipping countries are stored as ids with CountryData navigations, exposed as ICountryData
 * through GetBillingCountry and GetShippingCountry. BillingEmailAddress is lower-cased on every
 * assignment and has its own unique index. SignupState is mirrored by SignupStateString, and the
 * audit fields record who created and last updated the profile and when.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("TenantBasicProfiles")]
    public class TenantBasicProfileData : ITenantBasicProfile, ITenantBasicProfileIn
    {
        #region Constructor / Destructor

        public TenantBasicProfileData()
        {
        }

        /// <summary>
        /// Only the mapping fills this instance. With the parameterless constructor every property
        /// keeps its type default.
        /// </summary>
        public TenantBasicProfileData(ITenantBasicProfile data)
        {
            DataMapper.Map<ITenantBasicProfile, TenantBasicProfileData>(data, this);
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Returns the BillingCountry navigation as is, which is null when it has not been assigned
        /// or loaded. Setting BillingCountryId alone does not populate it.
        /// </summary>
        public ICountryData GetBillingCountry()
        {
            return this.BillingCountry;
        }

        public ICountryData GetShippingCountry()
        {
            return this.ShippingCountry;
        }

        #endregion

        #region Properties

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id
        {
            get; set;
        }

        /// <summary>
        /// The Subscribing tenant ID, uniquely identifies the tenant.
        /// </summary>
        [Required]
        [MaxLength(255)]
        [Index(IsUnique = true)]
        public string UserId
        {
            get;
            set;
        }

        public bool IsInvoiceManual
        {
            get;
            set;
        }

        [Required]
        [MaxLength(60)]
        public string BillingFirstName
        {
            get;
            set;
        }

        [Required]
        [MaxLength(60)]
        public string BillingLastName
        {
            get;
            set;
        }

        [MaxLength(40)]
        public string BillingCompany
        {
            get;
            set;
        }

        [Required]
        [MaxLength(60)]
        public string BillingAddress1
        {
            get;
            set;
        }

        [MaxLength(60)]
        public string BillingAddress2
        {
            get;
            set;
        }

        [Required]
        [MaxLength(50)]
        public string BillingCity
        {
            get;
            set;
        }

        [Required]
        [MaxLength(60)]
        public string BillingState
        {
            get;
            set;
        }

        [Required]
        [MaxLength(10)]
        public string BillingPostalCode
        {
            get;
            set;
        }

        /// <summary>
        /// Required and non-nullable, so every profile must reference a billing country.
        /// ShippingCountryId below is nullable and may be left empty.
        /// </summary>
        [Required]
        public long BillingCountryId
        {
            get;
            set;
        }

        [ForeignKey("BillingCountryId")]
        public virtual CountryData BillingCountry
        {
            get;
            set;
        }

        [Required]
        [MaxLength(15)]
        public string BillingPhoneNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Required like the phone number, so validation rejects a profile without a fax number.
        /// </summary>
        [Required]
        [MaxLength(15)]
        public string BillingFaxNumber
        {
            get;
            set;
        }
        /// <summary>
        /// Backing field for BillingEmailAddress. It starts null, so the property reads null until
        /// first assigned.
        /// </summary>
        [NotMapped]
        private string _billingEmailAddress;
        [Required]
        [MaxLength(255)]
        [Index("IX_BillingEmailAddress", IsUnique = true)]
        public string BillingEmailAddress
        {
            get
            {
                return _billingEmailAddress;
            }
            set
            {
                // Every assignment lower-cases the value with the invariant culture, so
                // "MixedCase" is stored as "mixedcase". The unique index therefore treats
                // addresses that differ only in case as the same. Null becomes an empty string,
                // which the [Required] check still rejects by default.
                _billingEmailAddress = (value != null) ? value.ToLowerInvariant() : string.Empty;
            }
        }

        [Required]
        [MaxLength(15)]
        public string CurrencyCode
        {
            get;
            set;
        }

        [MaxLength(60)]
        public string ShippingFirstName
        {
            get;
            set;
        }
        [MaxLength(60)]
        public string ShippingLastName
        {
            get;
            set;
        }
        [MaxLength(40)]
        public string ShippingCompany
        {
            get;
            set;
        }
        [MaxLength(60)]
        public string ShippingAddress1
        {
            get;
            set;
        }
        [MaxLength(60)]
        public string ShippingAddress2
        {
            get;
            set;
        }
        [MaxLength(50)]
        public string ShippingCity
        {
            get;
            set;
        }
        [MaxLength(60)]
        public string ShippingState
        {
            get;
            set;
        }
        [MaxLength(10)]
        public string ShippingPostalCode
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a profile may have no shipping country; GetShippingCountry then returns
        /// null.
        /// </summary>
        public long? ShippingCountryId
        {
            get;
            set;
        }
        [ForeignKey("ShippingCountryId")]
        public virtual CountryData ShippingCountry
        {
            get;
            set;
        }
        [MaxLength(15)]
        public string ShippingPhoneNumber
        {
            get;
            set;
        }

        [MaxLength(255)]
        public string ShippingEmailAddress
        {
            get;
            set;
        }
        
        ///<summary>
        ///This represents the tenant ID of the tenant who referred the current subscribing tenant
        ///(i.e. the current subscribing/signing up tenant). This field is set only if the tenant
        ///was referred by another (existing) tenant.
        ///</summary>
        public string ReferredBy
        {
            get;
            set;
        }
        
        public TenantSignupStateEnum SignupState
        {
            get;
            set;
        }

        [MaxLength(128)]
        public string SignupStateString
        {
            get
            {
                return SignupState.ToString();
            }
            set
            {
                // Null, or text that Enum.TryParse cannot match to a member name, leaves
                // SignupState unchanged. Numeric text is accepted even without a matching member.
                if (null == value)
                {
                    return;
                }
                
                TenantSignupStateEnum stateEnumValue;
                if (Enum.TryParse(value, out stateEnumValue))
                {
                    SignupState = stateEnumValue;
                }
            }
        }

        /// <summary>
        /// Optional, unlike Created.
        /// </summary>
        public DateTime? SignupDate
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable but [Required], so the type allows null while validation rejects a profile
        /// saved without a value. The same holds for LastUpdated.
        /// </summary>
        [Required]
        public DateTime? Created
        {
            get;
            set;
        }

        [Required]
        [MaxLength(400)]
        public string CreatedBy
        {
            get;
            set;
        }

        [Required]
        public DateTime? LastUpdated
        {
            get;
            set;
        }

        [Required]
        [MaxLength(400)]
        public string LastUpdatedBy
        {
            get;
            set;
        }
        #endregion
    }
}
