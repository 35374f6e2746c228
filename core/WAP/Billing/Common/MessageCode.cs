namespace SelbeLix.WAP.Billing.Common
{
    // The code is used to fetch the error messages in the 
    // localization resource file (e.g. en-US.xml).
    public enum MessageCode
    {
        /// <summary>
        /// The Message Code is Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Throttling Error Code.
        /// </summary>
        Throttled        = 1 << 1,
        /// <summary>
        /// Most codes are distinct powers of two, so they can be combined as flags; Throttled
        /// starts at 2, leaving 1 unused.
        /// </summary>
        Error            = 1 << 2,
        InputError       = 1 << 3,
        
        /// <summary>
        /// API Connection Error code
        /// </summary>
        WebsitesServiceAPIConnectionError = 1 << 4,

        /// <summary>
        /// Create User Error code.
        /// </summary>
        CreateUserError = 1 << 5,

        /// <summary>
        /// Create User Error code which should not be retried.
        /// </summary>
        CreateUserErrorDoNotRetry = CreateUserError + 1,

        /// <summary>
        /// Create Subscription Error code.
        /// </summary>
        CreateSubscriptionError = 1 << 6,

        /// <summary>
        /// Create Database Error code.
        /// </summary>
        CreateDatabaseError = 1 << 7,

        /// <summary>
        /// Create Website error code.
        /// </summary>
        CreateWebsiteError = 1 << 8,

        /// <summary>
        /// Equal to CreateWebsiteError plus one, that is 257, so it overlaps the low bits and
        /// cannot be tested as a separate flag.
        /// </summary>
        CreateWebsiteErrorDoNotRetry = CreateWebsiteError + 1,

        /// <summary>
        /// Actual Website Operation error code.
        /// </summary>
        WebsiteOperationError = 1 << 9,

        /// <summary>
        /// Download Deployment Package Error code.
        /// </summary>
        DownloadDeploymentPackageError = 1 << 10,

        /// <summary>
        /// MS Deploy Error code.
        /// </summary>
        PublishMsDeployError = 1 << 11,

        /// <summary>
        /// Add Subscription AddOn Error code.
        /// </summary>
        AddSubscriptionAddOnError = 1 << 12,
    }
}
