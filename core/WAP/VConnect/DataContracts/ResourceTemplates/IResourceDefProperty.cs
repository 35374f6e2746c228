namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    using SelbeLix.Operations.Common;
    using System.Collections.Generic;

    /// <summary>
    /// Implemented by resource definition properties that expose their settings as parameter
    /// values.
    /// </summary>
    public interface IResourceDefProperty
    {
        /// <summary>
        /// Returns the property's values as parameter entries.
        /// </summary>
        IEnumerable<ParamVal> GetPropertyValues();

        /// <summary>
        /// The value a parameter of the template's schema takes when none is given.
        /// </summary>
        object DefaultValue { get; }
    }
}
