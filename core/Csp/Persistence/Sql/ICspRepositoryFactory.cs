namespace SelbeLix.Csp.Persistence.Sql
{
    /// <summary>
    /// Implements the Factory pattern for the creation of <see cref="ICspRepository"/>.
    /// </summary>
    public interface ICspRepositoryFactory
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ICspRepository"/> and returns it.
        /// </summary>
        /// <returns>An instance of type <see cref="ICspRepository"/></returns>
        ICspRepository Create();
    }
}
