namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// A factory for creating the repository objects.
    /// </summary>
    public interface ISelbeLixBillingRepositoryFactory
    {
        #region Public Methods and Operators

        /// <summary>
        /// Creates a new instance (not singleton) of a repository.
        /// </summary>
        /// <returns>The new repository instance to use.</returns>
        ISelbeLixBillingRepository Create();

        /// <summary>
        /// Retrieves the database name currently configured.
        /// </summary>
        /// <returns>Database name.</returns>
        string GetDbKey();

        #endregion
    }
}
