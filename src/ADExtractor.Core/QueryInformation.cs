using System.Collections.Generic;

namespace telsaTia.ADExtractor.Core
{
	/// <summary>
	/// Query information used for result query
	/// </summary>
	public class QueryInformation
	{
		/// <summary>
		/// Exporters take their columns and parameter names from PropertiesToLoad. Display names
		/// must be unique for the SQL exporter's lookup.
		/// </summary>
		public QueryInformation()
		{
			// The default imposes no practical result cap unless set.
			this.SizeLimit = int.MaxValue;
		}

		/// <summary>
		/// Gets the discovery query
		/// </summary>
		public string Query { get; set; }

		/// <summary>
		/// Gets LDAP connection string
		/// </summary>
		public string LdapConnectionString { get; set; }

		/// <summary>
		/// Username for LDAP connection
		/// </summary>
		public string Username { get; set; }

		/// <summary>
		/// Password
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// Gets the list of properties to be loaded
		/// </summary>
		public IEnumerable<AdPropertyInfo> PropertiesToLoad { get; set; }

		/// <summary>
		/// Maximum count of results the search operation will retrieve
		/// </summary>
		public int SizeLimit { get; set; }
	}
}
