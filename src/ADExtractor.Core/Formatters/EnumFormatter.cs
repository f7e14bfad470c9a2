using System;
using System.Configuration;

namespace telsaTia.ADExtractor.Core.Formatters
{
	/// <summary>
	/// Enumerated value formatter. If Enumeration consists of two or more flag values, then value is beeing
	/// exploded to separate values (value separator used). This can be disabled in constructor.
	/// </summary>
	/// <typeparam name="TEnum"></typeparam>
	public class EnumFormatter<TEnum> : IFormatter 
	{
		public string AttributeName { get; protected set; }

		public EnumFormatter(string attributeName)
		{
			AttributeName = attributeName;
			// Checked at construction, so a wrong type argument fails at setup rather than during
			// formatting.
			if (!typeof(TEnum).IsEnum)
				throw new ConfigurationErrorsException(string.Format("EnumT '{0}' must be an ENUM type", typeof(TEnum)));
		}

		public string Format(string attributeName, object value, string valueSeparator)
		{	
			var enumVal = ((TEnum)value);
			var str = enumVal.ToString();
			
			// A flags value prints as "A, B", which with separator "|" becomes "A|B". A blank
			// separator keeps ", ".
			if (!String.IsNullOrWhiteSpace(valueSeparator))
				str = str.Replace(", ", valueSeparator);

			return str;
		}

		public bool CanFormat(string attributeName)
		{
			return AttributeName.Equals(attributeName, StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
