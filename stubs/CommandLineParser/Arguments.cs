// Stand-in for CommandLineArgumentsParser (NuGet), which is not served here: only what ADExtractor calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CommandLineParser.Exceptions;

namespace CommandLineParser.Arguments
{
	/// <summary>
	/// An argument, declared on a public field of the object handed to <see cref="CommandLineParser.ExtractArgumentAttributes"/>
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public abstract class Argument : Attribute
	{
		protected Argument(char shortName, string longName)
		{
			ShortName = shortName;
			LongName = longName;
			Optional = true;
		}

		public char ShortName { get; private set; }

		public string LongName { get; set; }

		public bool Optional { get; set; }

		public object DefaultValue { get; set; }

		public string Description { get; set; }

		public string FullDescription { get; set; }

		public string Example { get; set; }

		/// <summary>
		/// Converts the given text to the value of a field of the given type
		/// </summary>
		internal virtual object Convert(string value, Type fieldType, bool ignoreCase)
		{
			try
			{
				return fieldType.IsEnum ? Enum.Parse(fieldType, value, ignoreCase) : System.Convert.ChangeType(value, fieldType, CultureInfo.InvariantCulture);
			}
			catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is InvalidCastException)
			{
				throw new CommandLineException(string.Format("Value '{0}' of argument {1} is not a valid {2}", value, this, fieldType.Name));
			}
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(LongName) ? "-" + ShortName : string.Format("-{0}, --{1}", ShortName, LongName);
		}
	}

	/// <summary>
	/// An argument followed by its value
	/// </summary>
	public class ValueArgument : Argument
	{
		public ValueArgument(Type type, char shortName, string longName) : base(shortName, longName)
		{
		}
	}

	/// <summary>
	/// A value argument that takes one of <see cref="AllowedValues"/>
	/// </summary>
	public class EnumeratedValueArgument : ValueArgument
	{
		public EnumeratedValueArgument(Type type, char shortName, string longName) : base(type, shortName, longName)
		{
		}

		/// <summary>
		/// Comma-separated list of the allowed values
		/// </summary>
		public string AllowedValues { get; set; }

		internal override object Convert(string value, Type fieldType, bool ignoreCase)
		{
			var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			if (!AllowedValues.Split(',').Any(v => v.Trim().Equals(value, comparison)))
				throw new CommandLineException(string.Format("Value '{0}' of argument {1} is not one of {2}", value, this, AllowedValues));

			return base.Convert(value, fieldType, ignoreCase);
		}
	}

	/// <summary>
	/// An argument followed by a file name
	/// </summary>
	public class FileArgument : Argument
	{
		public FileArgument(char shortName, string longName) : base(shortName, longName)
		{
		}

		public bool FileMustExist { get; set; }

		internal override object Convert(string value, Type fieldType, bool ignoreCase)
		{
			var file = new FileInfo(value);
			if (FileMustExist && !file.Exists)
				throw new CommandLineException(string.Format("File '{0}' of argument {1} does not exist", file.FullName, this));

			return file;
		}
	}

	/// <summary>
	/// An argument without value: true when given
	/// </summary>
	public class SwitchArgument : Argument
	{
		public SwitchArgument(char shortName, bool defaultValue) : base(shortName, null)
		{
			DefaultValue = defaultValue;
		}
	}
}
