// Stand-in for CommandLineArgumentsParser (NuGet), which is not served here: only what ADExtractor calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommandLineParser.Arguments;
using CommandLineParser.Exceptions;

namespace CommandLineParser
{
	/// <summary>
	/// Sets the argument fields of an object from the command line
	/// </summary>
	public class CommandLineParser
	{
		private readonly List<KeyValuePair<FieldInfo, Argument>> _arguments = new List<KeyValuePair<FieldInfo, Argument>>();
		private object _target;

		public string ShowUsageHeader { get; set; }

		public string ShowUsageFooter { get; set; }

		public bool AcceptSlash { get; set; }

		public bool ShowUsageOnEmptyCommandline { get; set; }

		public bool CheckMandatoryArguments { get; set; }

		public bool IgnoreCase { get; set; }

		public bool AcceptEqualSignSyntaxForValueArguments { get; set; }

		/// <summary>
		/// Takes the public fields of the target that carry an <see cref="Argument"/>
		/// </summary>
		public void ExtractArgumentAttributes(object target)
		{
			_target = target;
			foreach (var field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				var argument = field.GetCustomAttribute<Argument>(true);
				if (argument != null)
					_arguments.Add(new KeyValuePair<FieldInfo, Argument>(field, argument));
			}
		}

		/// <summary>
		/// Sets the fields from the given arguments, the others to their default values
		/// </summary>
		public void ParseCommandLine(string[] args)
		{
			if (ShowUsageOnEmptyCommandline && args.Length == 0)
				ShowUsage();

			var given = new HashSet<FieldInfo>();
			for (var i = 0; i < args.Length; i++)
			{
				var token = args[i];

				string name;
				if (token.StartsWith("--"))
					name = token.Substring(2);
				else if (token.StartsWith("-") || (AcceptSlash && token.StartsWith("/")))
					name = token.Substring(1);
				else
					throw new CommandLineException(string.Format("Unknown argument '{0}'", token));

				string value = null;
				var equalSign = name.IndexOf('=');
				if (AcceptEqualSignSyntaxForValueArguments && equalSign > 0)
				{
					value = name.Substring(equalSign + 1);
					name = name.Substring(0, equalSign);
				}

				var entry = _arguments.FirstOrDefault(a => Matches(a.Value, name));
				if (entry.Value == null)
					throw new CommandLineException(string.Format("Unknown argument '{0}'", token));

				object fieldValue = true;
				if (!(entry.Value is SwitchArgument))
				{
					if (value == null)
					{
						if (++i >= args.Length)
							throw new CommandLineException(string.Format("Value of argument {0} is missing", entry.Value));
						value = args[i];
					}
					fieldValue = entry.Value.Convert(value, entry.Key.FieldType, IgnoreCase);
				}

				entry.Key.SetValue(_target, fieldValue);
				given.Add(entry.Key);
			}

			foreach (var entry in _arguments.Where(a => !given.Contains(a.Key)))
			{
				if (CheckMandatoryArguments && !entry.Value.Optional)
					throw new CommandLineException(string.Format("Argument {0} is mandatory", entry.Value));

				if (entry.Value.DefaultValue != null || !entry.Key.FieldType.IsValueType)
					entry.Key.SetValue(_target, entry.Value.DefaultValue);
			}
		}

		private bool Matches(Argument argument, string name)
		{
			var comparison = IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return name.Equals(argument.ShortName.ToString(), comparison) || name.Equals(argument.LongName, comparison);
		}

		/// <summary>
		/// Prints the header, each argument and the footer
		/// </summary>
		public void ShowUsage()
		{
			Console.WriteLine(ShowUsageHeader);
			foreach (var argument in _arguments.Select(a => a.Value))
			{
				Console.WriteLine("{0}{1}\t{2}", argument, argument.Optional ? "" : " (mandatory)", argument.Description);
				if (!string.IsNullOrEmpty(argument.FullDescription))
					Console.WriteLine("\t{0}", argument.FullDescription);
				if (!string.IsNullOrEmpty(argument.Example))
					Console.WriteLine("\tExample: {0}", argument.Example);
			}
			Console.WriteLine(ShowUsageFooter);
		}

		/// <summary>
		/// Prints each argument with the value it got
		/// </summary>
		public void ShowParsedArguments()
		{
			foreach (var entry in _arguments)
				Console.WriteLine("{0}: {1}", entry.Value, entry.Key.GetValue(_target));
		}
	}
}
