/*
 * Formats attributes whose names start or end with 'SID', ignoring case, such as objectSid or
 * sidHistory. The value is read as a binary security identifier from offset 0 and returned in its
 * S-1-… string form.
 */
using System;
using System.Security.Principal;

namespace telsaTia.ADExtractor.Core.Formatters
{
	/// <summary>
	/// Formatter for ObjectSID and other SID attributes.
	/// </summary>
	public class SidFormatter : IFormatter
	{
		public string Format(string attributeName, object value, string valueSeparator)
		{
			return new SecurityIdentifier((byte[])value, 0).Value;
		}

		public bool CanFormat(string attributeName)
		{
			return IsSidProperty(attributeName);
		}

		protected virtual bool IsSidProperty(string prop)
		{
			return prop.StartsWith("SID", StringComparison.InvariantCultureIgnoreCase) ||
				   prop.EndsWith("SID", StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
