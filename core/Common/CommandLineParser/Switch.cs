/*
 * Turns attributed properties of an object into command-line switches and applies parsed input
 * back to them. GetCommandSwitches reflects over an instance's public properties, and
 * GetCommandSwitch builds a Switch for each property carrying CommandLineSwitchAttribute. Each
 * Switch holds its name, whether it is optional, and either a fixed SetTo value or a CommandParam
 * parser, plus summary and remarks text read from the XML help document that
 * CommandMethod.GetHelpXml returns. GetRepresentation renders usage text, and Invoke writes the
 * fixed or parsed value into the property on Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.XPath;
using System.Text;

namespace SelbeLix.Common.CommandLineParser
{
	public class Switch
	{
		public object Instance { get; set; }

		public string SwitchName { get; set; }

		public bool IsOptional { get; set; }

		public object SetTo { get; set; }

		public bool IsShowInGenericHelp { get; set; }

		/// <summary>
		/// For an optional switch named "out" that has a Parameter, this yields "[/out:" plus the
		/// parameter's representation plus "]". A switch with no Parameter yields just "/out".
		/// </summary>
		public string GetRepresentation()
		{
			string extraSwitchInfo = "";
			if (this.Parameter != null)
			{
				extraSwitchInfo = ":" + Parameter.GetRepresentation();
			}

			var str = new StringBuilder();

			if (this.IsOptional)
			{
				str.Append("[");
			}

			str.Append("/" + this.SwitchName + extraSwitchInfo);

			if (this.IsOptional)
			{
				str.Append("]");
			}

			return str.ToString();
		}

		/// <summary>
		/// Matches the documentation member id, e.g. "P:Ns.Options.Verbose", and returns null when
		/// there is no help XML or no matching member. Every descendant element is scanned, so a
		/// later summary or remarks element overwrites an earlier one.
		/// </summary>
		private static CommandData GetCommentCommandData(PropertyInfo property)
		{
			var data = new CommandData();

			// XML
			var helpXPath = CommandMethod.GetHelpXml();
			if (helpXPath == null)
			{
				return null;
			}
			var expr = helpXPath.Compile("/doc/members/member");
			helpXPath.Select(expr);
			var matchName = "P:" + property.DeclaringType.FullName + "." + property.Name;

			foreach (XPathNavigator member in helpXPath.Select(expr))
			{
				var name = member.GetAttribute("name", "");
				if (name == matchName)
				{
					// Found
					foreach (XPathNavigator dom in member.SelectDescendants(XPathNodeType.Element, false))
					{
						if (dom.Name == "summary")
						{
							data.Summary = ReadXml(dom);
							continue;
						}

						if (dom.Name == "remarks")
						{
							data.Remarks = ReadXml(dom);
							continue;
						}
					}
					data.Parameters = null;
					return data;
				}

			}
			return null;
		}

		internal static string ReadXml(XPathNavigator element)
		{
			var sb = new StringBuilder();
			foreach (XPathNavigator child in element.SelectChildren(XPathNodeType.All))
			{
				ProcessNav(sb, child);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Elements other than br and nbsp get two line breaks before their content is read
		/// recursively through ReadXml. In text nodes, each line is trimmed and the lines are
		/// joined with single spaces.
		/// </summary>
		private static void ProcessNav(StringBuilder str, XPathNavigator nav)
		{
			if (nav.NodeType == XPathNodeType.Element)
			{
				// Recursive
				switch (nav.Name)
				{
					case "br":
						str.AppendLine();
						break;
					case "nbsp":
						str.Append(' ');
						break;
					default:
						str.AppendLine();
						str.AppendLine();
						str.Append(ReadXml(nav));
						break;
				}
			}
			else if (nav.NodeType == XPathNodeType.Text)
			{
				str.Append(String.Join(" ", nav.Value.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Select(line => line.Trim())).Trim(Constants.CR).Trim());
			}
		}

		public static Switch GetCommandSwitch(PropertyInfo property, object instance, CommandLineSwitchAttribute switchAttribute = null)
		{
			CommandLineSwitchAttribute attribute;
			if (switchAttribute != null)
			{
				attribute = switchAttribute;
			}
			else
			{
				// SingleOrDefault throws if the property carries more than one matching attribute.
				attribute = (CommandLineSwitchAttribute)property.GetCustomAttributes(typeof(CommandLineSwitchAttribute), true).SingleOrDefault();
			}

			if (attribute == null)
			{
				return null;
			}

			var @switch = new Switch();
			@switch.Instance = instance;
			@switch.IsOptional = attribute.IsOptional;
			@switch.PropertyInfo = property;
			@switch.SetTo = attribute.SetTo;
			@switch.IsShowInGenericHelp = attribute.IsShowInGenericHelp;

			if (attribute.Name != null)
			{
				@switch.SwitchName = attribute.Name;
			}
			else
			{
				// Without an explicit name, the switch is named after the property.
				@switch.SwitchName = property.Name;
			}

			var commentData = GetCommentCommandData(property);

			// Only switches without a fixed SetTo value get a parser, so Parameter stays null for
			// flag-style switches.
			if (attribute.SetTo == null)
			{
				@switch.Parameter = CommandParam.CreateCommand(property.PropertyType, null, false, null, property.GetCustomAttributes(true));
			}

			if (commentData != null)
			{
				@switch.CommentData = commentData;
			}
			else
			{
				// With no documentation, callers still receive a CommandData with an empty
				// Parameters array.
				@switch.CommentData = new CommandData();
				@switch.CommentData.Parameters = new KeyValuePair<string, string>[] { };
			}

			return @switch;
		}

		public CommandData CommentData { get; set; }

		public CommandParam Parameter { get; set; }

		public Type SwitchType { get; set; }

		public static List<Switch> GetCommandSwitches(object instance)
		{
			var result = new List<Switch>();
			// Properties without the attribute return null from GetCommandSwitch and are left out.
			foreach (var property in instance.GetType().GetProperties())
			{
				var cmdSwitch = GetCommandSwitch(property, instance);
				if (cmdSwitch != null)
				{
					result.Add(cmdSwitch);
				}
			}
			return result;
		}

		public PropertyInfo PropertyInfo { get; set; }

		/// <summary>
		/// A switch with SetTo must receive no value, and one without SetTo must receive one. For
		/// example, SetTo = true with argValue "x" throws InputException.
		/// </summary>
		public void Invoke(string argValue)
		{
			if (SetTo != null && argValue != null)
			{
				throw new InputException(SwitchName + " does not take input");
			}

			if (SetTo == null && argValue == null)
			{
				throw new InputException(SwitchName + " requires input");
			}

			object result;
			if (SetTo == null)
			{
				result = Parameter.Parse(argValue);
			}
			else
			{
				result = SetTo;
			}

			PropertyInfo.SetValue(Instance, result, null);
		}
	}
}
