/*
 * Runs values through the formatters the program itself registers, using the raw types Active
 * Directory returns: binary SID and GUID, a file time and a flag integer. It also checks that null
 * becomes an empty string and that a value no formatter claims is returned unchanged.
 */
using System;
using System.Globalization;
using telsaTia.ADExtractor.Core;
using Xunit;

namespace telsaTia.ADExtractor.Tests
{
	/// <summary>
	/// Value formatting as the program registers it, with the types Active Directory returns
	/// </summary>
	public class FormatterTests
	{
		/// <summary>
		/// Goes through the static FormatterFactory on ActiveDirectoryExtractor, so these cases
		/// cover the program's real registrations; "|" is the separator for multi-valued results.
		/// </summary>
		private static object Format(string attributeName, object value)
		{
			return ActiveDirectoryExtractor.FormatterFactory.TryFormat(attributeName, value, "|");
		}

		[Fact]
		public void FormatsTheTypesActiveDirectoryReturns()
		{
			var sid = new byte[] { 1, 5, 0, 0, 0, 0, 0, 5, 21, 0, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 3, 0, 0, 0, 0xF4, 1, 0, 0 };
			var guid = Guid.Parse("6f9619ff-8b86-d011-b42d-00c04fc964ff");
			// ToFileTime reads the DateTime as local time. The expected text is built from the
			// same DateTime in the current UI culture, so the test passes whatever the machine's
			// time zone and culture.
			var fileTime = new DateTime(2024, 5, 6, 7, 8, 9).ToFileTime();

			Assert.Equal("S-1-5-21-1-2-3-500", Format("objectSid", sid));
			// Guid.ToByteArray gives the byte order in which AD stores objectGUID, and the
			// formatter must turn it back into the same canonical text.
			Assert.Equal("6f9619ff-8b86-d011-b42d-00c04fc964ff", Format("objectGUID", guid.ToByteArray()));
			Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9).ToString(CultureInfo.CurrentUICulture), Format("pwdLastSet", fileTime));
			// 514 is 512 (NORMAL_ACCOUNT) plus 2 (ACCOUNTDISABLE). The set flags are named and
			// joined with the given separator, here '|'.
			Assert.Equal("ACCOUNTDISABLE|NORMAL_ACCOUNT", Format("userAccountControl", 514));
		}

		[Fact]
		public void NullBecomesEmptyAndUnclaimedValuesPass()
		{
			// Null gives "" even for an attribute a formatter claims.
			Assert.Equal("", Format("objectSid", null));
			// An unclaimed attribute keeps its original value and type: the int 42 comes back, not
			// the string "42".
			Assert.Equal(42, Format("cn", 42));
		}
	}
}
