/*
 * Validates an object against its data-annotation attributes and wraps the errors in a result
 * whose HasError is true when any were found.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SelbeLix.Payment.Contracts
{
    public class EntityValidator<T> where T : class
    {
        public EntityValidationResult Validate(T entity)
        {
            var validationResults = new List<ValidationResult>();
            var vc = new ValidationContext(entity, null, null);
            // Passing true checks every validation attribute, not only Required. The bool return
            // is ignored because the list carries the same outcome.
            Validator.TryValidateObject(entity, vc, validationResults, true);

            return new EntityValidationResult(validationResults);
        }
    }

    public class EntityValidationResult
    {
        public IList<ValidationResult> Errors { get; private set; }

        public bool HasError
        {
            get
            {
                return Errors.Count > 0;
            }
        }

        public EntityValidationResult(IList<ValidationResult> errors = null)
        {
            this.Errors = errors ?? new List<ValidationResult>();
        }
    }
}
