namespace SelbeLix.Payment.Contracts
{
    /// <summary>
    /// Runs the data annotation checks of an entity through EntityValidator.
    /// </summary>
    public static class ValidationHelper
    {
        public static EntityValidationResult ValidateEntity<T>(T entity) where T : class
        {
            return new EntityValidator<T>().Validate(entity);
        }
    }
}
