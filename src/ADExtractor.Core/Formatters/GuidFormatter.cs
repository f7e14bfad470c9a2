/*
 * Formats attributes whose names start or end with 'Guid', ignoring case, such as objectGUID. A
 * byte array is read as a Guid and printed in hyphenated form; any other value is printed with
 * ToString, and null gives an empty string.
 */
using System;

namespace telsaTia.ADExtractor.Core.Formatters
{
	/// <summary>
	/// Formatter for objectGUID and other guid attributes.
	/// </summary>
	public class GuidFormatter : IFormatter
	{
		public string Format(string attributeName, object value, string valueSeparator)
		{
			var valueAsByteArray = value as byte[];
			if (valueAsByteArray != null)
				return new Guid(valueAsByteArray).ToString();

			return (value ?? "").ToString();
		}

		public bool CanFormat(string attributeName)
		{
			return IsGuidProperty(attributeName);
		}

		protected virtual bool IsGuidProperty(string prop)
		{
			return prop.StartsWith("Guid", StringComparison.InvariantCultureIgnoreCase) ||
				   prop.EndsWith("Guid", StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
