using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.XPath;

namespace SelbeLix.Common.CommandLineParser
{
	public class CommandMethod
	{
		public object Instance { get; set; }

		public MethodInfo Method { get; set; }

		public string Group { get; set; }

		public List<CommandParam> Parameters { get; set; }

		public CommandData CommentData { get; set; }

		/// <summary>
		/// Set by ToolUtil.AddTool to the assembly of the command set being added, so its help
		/// file is found even when the entry assembly has none.
		/// </summary>
		internal static Assembly ToolAssembly { get; set; }

		/// <summary>
		/// Reads "AssemblyName.xml" beside the command set's assembly, else beside the entry
		/// assembly. Returns null when neither exists.
		/// </summary>
		public static XPathNavigator GetHelpXml()
		{
			foreach (var assembly in new[] { ToolAssembly, Assembly.GetEntryAssembly() })
			{
				if (assembly == null)
				{
					continue;
				}

				var path = Path.Combine(Path.GetDirectoryName(assembly.Location), assembly.GetName().Name + ".xml");
				if (File.Exists(path))
				{
					return new XPathDocument(path).CreateNavigator();
				}
			}

			return null;
		}

		private static CommandData GetCommentCommandData(MethodInfo method)
		{
			var helpXPath = CommandMethod.GetHelpXml();
			if (helpXPath == null)
			{
				return null;
			}

			// Documentation names carry the parameter types, e.g. "M:Ns.Type.Run(System.Int32)",
			// so the name is matched up to the parenthesis.
			var matchName = "M:" + method.DeclaringType.FullName + "." + method.Name;
			foreach (XPathNavigator member in helpXPath.Select("/doc/members/member"))
			{
				var name = member.GetAttribute("name", "");
				if (name == matchName || name.StartsWith(matchName + "("))
				{
					var data = new CommandData();
					var parameters = new List<KeyValuePair<string, string>>();
					foreach (XPathNavigator dom in member.SelectChildren(XPathNodeType.Element))
					{
						if (dom.Name == "summary")
						{
							data.Summary = Switch.ReadXml(dom);
						}
						else if (dom.Name == "remarks")
						{
							data.Remarks = Switch.ReadXml(dom);
						}
						else if (dom.Name == "param")
						{
							parameters.Add(new KeyValuePair<string, string>(dom.GetAttribute("name", ""), Switch.ReadXml(dom)));
						}
					}
					data.Parameters = parameters.ToArray();
					return data;
				}
			}
			return null;
		}

		public static List<CommandMethod> GetCommandMethods(object instance)
		{
			var result = new List<CommandMethod>();
			foreach (var method in instance.GetType().GetMethods())
			{
				var attribute = (CommandLineAttribute)method.GetCustomAttributes(typeof(CommandLineAttribute), true).SingleOrDefault();
				if (attribute == null)
				{
					continue;
				}

				var command = new CommandMethod();
				command.Instance = instance;
				command.Method = method;
				command.Group = attribute.Group;
				command.Parameters = method.GetParameters().Select(p => CommandParam.CreateCommand(p.ParameterType, p.Name, p.IsOptional, p.DefaultValue, p.GetCustomAttributes(true))).ToList();
				command.CommentData = GetCommentCommandData(method);
				if (command.CommentData == null)
				{
					command.CommentData = new CommandData();
					command.CommentData.Parameters = new KeyValuePair<string, string>[] { };
				}
				result.Add(command);
			}
			return result;
		}

		public string GetRepresentation()
		{
			return String.Join(" ", new[] { this.Method.Name }.Concat(this.Parameters.Select(p => p.GetRepresentation())));
		}

		/// <summary>
		/// Values fill the parameters in order; missing optional ones take their defaults. A
		/// returned Task is waited for, so async commands finish before Main returns.
		/// </summary>
		public void Invoke(string[] values)
		{
			var args = new object[this.Parameters.Count];
			for (int i = 0; i < args.Length; i++)
			{
				if (i < values.Length)
				{
					args[i] = this.Parameters[i].Parse(values[i]);
				}
				else if (this.Parameters[i].IsOptional)
				{
					args[i] = this.Parameters[i].DefaultValue;
				}
				else
				{
					throw new InputException(this.Parameters[i].Name + " requires input");
				}
			}

			var task = this.Method.Invoke(this.Instance, args) as Task;
			if (task != null)
			{
				task.Wait();
			}
		}
	}
}
