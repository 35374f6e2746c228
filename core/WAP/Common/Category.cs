using System.Collections.Generic;
using SelbeLix.WAP.Common.PowerShell;

namespace SelbeLix.WAP.Common
{
    public class Category
    {
        /// <summary>
        /// Parameters starts as an empty list so callers can add to it straight away.
        /// AllowNewParameters defaults to false.
        /// </summary>
        public Category()
        {
            this.Parameters = new List<Parameter>();
        }

        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        /// <value>The name of the category.</value>
        public string CategoryName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow new parameters].
        /// </summary>
        /// <value><c>true</c> if [allow new parameters]; otherwise, <c>false</c>.</value>
        public bool AllowNewParameters { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public List<Parameter> Parameters { get; set; }
    }
}
