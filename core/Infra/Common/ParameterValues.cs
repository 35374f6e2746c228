/*
 * Holds a list of named parameter values and looks one up by name.
 */
namespace SelbeLix.Infra.Common
{
	using System.Collections.Generic;
	using System.Linq;

	public class ParameterValues
	{
		public List<ParamVal> Values { get; set; }

		public ParameterValues()
		{
			Values = new List<ParamVal>();
		}

		public string GetValue(string name, string defaultValue = null)
		{
			// The name match ignores case and the first match wins; if nothing matches, the
			// default is returned.
			var paramVal = Values.FirstOrDefault(p => p.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));

			return paramVal != null ? paramVal.Value : defaultValue;
		}
	}
}
