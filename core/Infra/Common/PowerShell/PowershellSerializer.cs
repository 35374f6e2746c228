namespace SelbeLix.Infra.Common.PowerShell
{
	using System.Collections;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using SelbeLix.WAP.Common.PowerShell;

	/// <summary>
	/// Writes the public properties of an IPowershellSerializable object as the body of a
	/// PowerShell hashtable literal, one "Name = value" line each (Script wraps it in @{ }).
	/// Nested objects become hashtables and lists of them arrays of hashtables.
	/// </summary>
	public class PowershellSerializer
	{
		private static readonly PowershellValueSerializer VSer = new PowershellValueSerializer();

		public string Serialize(IPowershellSerializable value)
		{
			var sb = new StringBuilder();
			foreach (var prop in value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
			{
				sb.Append(prop.Name).Append(" = ").Append(this.GetValue(prop.PropertyType, prop.Name, prop.GetValue(value))).Append("\n");
			}
			return sb.ToString();
		}

		private string GetValue(System.Type type, string name, object value)
		{
			string str;
			if (VSer.TrySerializeType(type, name, value, out str))
			{
				return str;
			}
			if (value == null)
			{
				return PowershellValueSerializer.NULL;
			}
			if (value is IPowershellSerializable)
			{
				return "@{\n" + this.Serialize((IPowershellSerializable)value) + "}";
			}
			if (value is IEnumerable)
			{
				return "@(" + string.Join(",", ((IEnumerable)value).Cast<object>()
					.Select(o => this.GetValue(o == null ? typeof(object) : o.GetType(), name, o))) + ")";
			}
			return VSer.GetStringValue(value, name);
		}
	}
}
