/*
 * Base for persisted id mappings, where each subclass's single string key joins its constructor
 * ids with a pipe.
 */
using System.ComponentModel.DataAnnotations;

namespace SelbeLix.WAP.Billing.Common.WHMCS.Mappings
{
    public abstract class IdentityMapping
    {
        private const string IdDelimiter = "|";

        protected IdentityMapping(params string[] ids)
        {
            Id = CreateId(ids);
        }

        [Key]
        public string Id { get; private set; }

        /// <summary>
        /// Example: CreateId("s1", "a2", "i3") gives "s1|a2|i3", so lookups must pass ids in the
        /// constructor's order.
        /// </summary>
        public static string CreateId(params string[] ids)
        {
            return string.Join(IdDelimiter, ids);
        }
    }
}
