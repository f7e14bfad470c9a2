using System;
using System.DirectoryServices;
using telsaTia.ADExtractor.Core;
using telsaTia.ADExtractor.Properties;
using CommandLineParser.Arguments;
using telsaTia.ADExtractor.Core.Exporters;
using telsaTia.ADExtractor.Core.Exporters.Csv;

namespace telsaTia.ADExtractor
{
	/// <summary>
	///  The
	///  <see cref="ExportCommandBase">export-command-base</see>
	///  class.
	/// </summary>
	abstract class ExportCommandBase
	{
		#region Arguments

		/// <summary>
		/// LDAP-Query
		/// </summary>
		[ValueArgument(typeof(string), 'q', "query", Optional = false, 
			Description = "the LDAP query to perform",
			Example = "\"(&(objectCategory=User)(initials=*))\"", 
			FullDescription = "The LDAP query must be in double-quotes, if it contains an ampersand or other commandline-reserved symbols!")]
		public string Query;

		/// <summary>
		/// Comma-separated list of properties
		/// </summary>
		[ValueArgument(typeof(string), 'f', "fields", Optional = false, DefaultValue = null,
			Description = "comma-separated list of properties",
			Example = "-f sn,sAMAccountName,count(member),all(member),RunID=Literal(1234)",
			FullDescription = "The following aggregators are supported:\r\nall:     exports all attribute-entries, separated using the mvsep argument\r\ncount:   returns the numer of entries found in the specified attribute/field\r\nliteral: returns the exact value specified")]
		public string PropertiesToLoad;

		/// <summary>
		/// Separator for multi-values
		/// </summary>
		[ValueArgument(typeof(string), 'm', "mvsep", Optional = true, DefaultValue = "|",
			Description = "the separator to use with the All() aggregate",
			Example = "-m ,")]
		public string MultiValueSeparator;

		/// <summary>
		/// LDAP-Connection-String; e.g. 'LDAP://contoso.com'
		/// </summary>
		[ValueArgument(typeof(string), 'c', "conn", Optional = true, 
			Description = "an LDAP Connection-string", 
			Example = "-c LDAP://mydomain.com")]
		public string LdapConnectionString;

		/// <summary>
		/// LDAP-Username
		/// </summary>
		[ValueArgument(typeof(string), 'u', "user", Optional = true, 
			Description = "a valid user-name on the target server/domain", 
			Example = "-u admin")]
		public string LdapUsername;

		/// <summary>
		/// LDAP-SizeLimit
		/// </summary>
		[ValueArgument(typeof(int), 'l', "limit", Optional = true, DefaultValue = 0,
			Description = "0 = use LDAP default (1000), all else returns all records found",
			FullDescription = "see http://msdn.microsoft.com/en-us/library/system.directoryservices.directorysearcher.sizelimit.aspx.",
			Example = "-l 1")]
		public int SizeLimit;

		/// <summary>
		/// LDAP-Password
		/// </summary>
		[ValueArgument(typeof(string), 'p', "pwd", Optional = true, 
			Description = "the password corresponding to the supplied LDAP username", 
			Example = "-p myPassword")]
		public string LdapPassword;

		/// <summary>
		/// Whether to display warnings and other non-data errors
		/// </summary>
		[SwitchArgument('t', false, LongName = "quiet", Optional = true, Description = "Whether to show warnings and other non-data information",
			Example = "--quiet")]
		public bool Silent;
		#endregion

		/// <summary>
		/// Called before the query is eecuted
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>Whether to continue</returns>
		protected virtual bool OnBeforeRunQuery(QueryInformation query)
		{
			// By default every query proceeds. Subclasses return false to stop Execute with exit
			// code 1.
			return true;
		}

		/// <summary>
		/// Returns any additional help-text to display in the console
		/// </summary>
		public virtual string GetAdditionalHelpText()
		{
			// An empty string leaves the usage footer unchanged when Program prepends it.
			return "";
		}

		/// <summary>
		/// Exports the data.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="result">The result.</param>
		/// <returns></returns>
		protected abstract bool Export(QueryInformation query, SearchResultCollection result);

		/// <summary>
		/// Executes this instance.
		/// </summary>
		/// <returns></returns>
		public int Execute()
		{
			// The order matters. The password is settled first, so the QueryInformation built next
			// carries the final credentials. A false from any step returns 1. Exceptions propagate
			// to Main.
			if (!EnsurePasswordIfUserSpecified())
			{
				return 1;
			}

			var qi = BuildQueryInformation();

			if (!OnBeforeRunQuery(qi))
			{
				return 1;
			}

			var result = RunQuery(qi);

			if (!Export(qi, result))
			{
				return 1;
			}
		
			return 0;
		}

		/// <summary>
		/// Runs the LDAP-query
		/// </summary>
		/// <returns></returns>
		protected virtual SearchResultCollection RunQuery(QueryInformation query)
		{
			var extractor = new ActiveDirectoryExtractor();
			return extractor.QueryActiveDirectory(query);
		}

		/// <summary>
		/// Builds the query information.
		/// </summary>
		/// <returns></returns>
		protected virtual QueryInformation BuildQueryInformation()
		{
			// The parser requires this argument, so it is non-null here. "sn,count(member)" yields
			// two properties. Every property gets the same MultiValueSeparator, "|" by default.
			var properties = AdPropertyInfo.Parse(PropertiesToLoad.Split(','));
			foreach (var property in properties)
				property.ValueSeparator = MultiValueSeparator;

			return new QueryInformation
			{
				Query = Query,
				PropertiesToLoad = properties,
				LdapConnectionString = LdapConnectionString, 
				Username = LdapUsername, 
				Password = LdapPassword,
				SizeLimit = SizeLimit
			};
		}

		/// <summary>
		/// If a specified user-name does not have a password, asks the user for one
		/// </summary>
		/// <returns></returns>
		protected virtual bool EnsurePasswordIfUserSpecified()
		{
			// Whitespace-only counts as missing. The prompt appears only when a username is set
			// and no usable password was given.
			if (string.IsNullOrWhiteSpace(LdapUsername) || !string.IsNullOrWhiteSpace(LdapPassword))
			{
				return true;
			}

			AskForPassword();

			// Pressing Enter without typing leaves the password blank, so Execute stops with 1.
			return !string.IsNullOrWhiteSpace(LdapPassword);
		}

		/// <summary>
		/// Asks for for password.
		/// </summary>
		protected virtual void AskForPassword()
		{
			Console.WriteLine(Resources.EnterPassword);
			while (true)
			{
				// Intercepting suppresses the echo, so the typed character never appears. A '*' is
				// written instead.
				var key = Console.ReadKey(true);

				if (key.Key == ConsoleKey.Enter)
				{
					break;
				}

				if (key.Key == ConsoleKey.Backspace)
				{
					// Writing backspace, space, backspace erases the last '*' on screen. Nothing
					// happens on an empty password.
					if (!string.IsNullOrEmpty(LdapPassword))
					{
						LdapPassword = LdapPassword.Remove(LdapPassword.Length - 1);
						Console.Write(key.KeyChar);
						Console.Write(' ');
						Console.Write(key.KeyChar);
					}
					continue;
				}

				// Other control keys are ignored, such as Tab, Escape and arrows, whose KeyChar is
				// '\0'.
				if (char.IsControl(key.KeyChar))
				{
					continue;
				}

				// LdapPassword starts null. Concatenating null with a char yields a one-character
				// string.
				LdapPassword += key.KeyChar;
				Console.Write('*');
			}
			Console.WriteLine();
		}
	}
}
