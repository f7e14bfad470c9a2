/*
 * Turns lastLogon and pwdLastSet values, matched ignoring case, into date-time text in the current
 * UI culture. The boxed Int64 is read as a Windows file time in 100-nanosecond ticks since 1601
 * UTC, shown as local time.
 */
using System;
using System.Globalization;

namespace telsaTia.ADExtractor.Core.Formatters
{
	/// <summary>
	/// Formatter for DateTime attributes.
	/// </summary>
	public class DateTimeFormatter : IFormatter
	{
		public string Format(string attributeName, object value, string valueSeparator)
		{
			var ts = (Int64)value;

			return DateTime.FromFileTime(ts).ToString(CultureInfo.CurrentUICulture);
		}

		public bool CanFormat(string attributeName)
		{
			switch (attributeName.ToLowerInvariant())
			{
				case "lastlogon":
				case "pwdlastset":
					return true;
				default:
					return false;
			}
		}
	}
}
