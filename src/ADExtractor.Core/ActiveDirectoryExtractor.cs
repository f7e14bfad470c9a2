using System;
using System.DirectoryServices;
using System.Linq;
using telsaTia.ADExtractor.Core.Formatters;

namespace telsaTia.ADExtractor.Core
{
	/// <summary>
	/// Provides LDAP-based extraction of AD-Information.
	/// </summary>
	public class ActiveDirectoryExtractor
	{

		/// <summary>
		/// The <see cref="IFormatter" />-factory-instance
		/// </summary>
		public static readonly FormatterFactory FormatterFactory;

		/// <summary>
		/// Initializes the <see cref="ActiveDirectoryExtractor"/> class.
		/// </summary>
		static ActiveDirectoryExtractor()
		{
			// The formatters are registered once for the whole process. GetValue and the tests
			// reach them through this static field, so every instance and caller sees the same
			// set.
			FormatterFactory = new FormatterFactory();
			FormatterFactory.RegisterFormatter(new SidFormatter());
			FormatterFactory.RegisterFormatter(new GuidFormatter());
			FormatterFactory.RegisterFormatter(new DateTimeFormatter());
			// The enum formatter is bound to the attribute name "userAccountControl" only. Other
			// attributes holding the same flags are not formatted by it.
			FormatterFactory.RegisterFormatter(new EnumFormatter<UserAccountControlTypes>("userAccountControl"));
		}

		/// <summary>
		/// Queries the active directory, using the given parameters
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns></returns>
		public SearchResultCollection QueryActiveDirectory(QueryInformation query)
		{
			using (DirectoryEntry ldapCon = GetAdConnection(query))
			{
				using (var searcher = new DirectorySearcher(ldapCon))
				{
					// Only the bare attribute names go to the server. Display names, aggregation,
					// value indexes and sub-properties are applied afterwards in GetValue.
					searcher.PropertiesToLoad.AddRange(query.PropertiesToLoad.Select(pi => pi.PropertyName).ToArray());

					// Referrals are followed, and the search covers the whole subtree below the
					// base of the connection string.
					searcher.ReferralChasing = ReferralChasingOption.All;
					searcher.SearchScope = SearchScope.Subtree;

					// A limit of zero or less leaves the searcher's defaults. A positive limit
					// caps the result count and also sets the page size to the same number.
					if (query.SizeLimit > 0)
					{
						searcher.SizeLimit = query.SizeLimit;
						searcher.PageSize = query.SizeLimit;
					}

					searcher.Filter = query.Query;
					try
					{
						return searcher.FindAll(); //queries the active directory
					}
					catch (DirectoryServicesCOMException dsce)
					{
						// Only these exact ErrorCode/ExtendedError pairs are turned into a
						// friendlier message. Any other COM error is rethrown unchanged.
						if (dsce.ErrorCode == -2147023570 && dsce.ExtendedError == -2146893044)
						{
							throw new ApplicationException("Invalid LDAP credentials!", dsce);
						}
						// The unchecked cast is needed because the hex literal is larger than
						// int.MaxValue.
						if (dsce.ErrorCode == unchecked ((int) 0x8007202B ) && dsce.ExtendedError == 8235)
						{
							throw new ApplicationException("Invalid LDAP ConnectionString!", dsce);
						}
						throw;
					}
					catch (System.Runtime.InteropServices.COMException cex)
					{
						if (cex.ErrorCode == unchecked((int) 0x80004005 ))
						{
							throw new ApplicationException("Invalid LDAP ConnectionString!", cex);
						}
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Extracts the value of a specified property, using the given search-result, and an optional LDAP connection-string.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="prop">The property to extract.</param>
		/// <param name="query"></param>
		/// <returns>The value of the requested property</returns>
		/// <exception cref="System.ArgumentOutOfRangeException"></exception>
		public static object GetValue(SearchResult item, AdPropertyInfo prop, QueryInformation query)
		{
			object value;
			switch (prop.Aggregation)
			{
				// Literal gives back the text inside the parentheses, e.g. literal(42) yields
				// "42", without touching the entry.
				case AggregationType.Literal:
					value = prop.PropertyName;
					break;

				case AggregationType.None:
					// "path" (any case) gives the entry's ADsPath instead of an attribute. An
					// index at or past the value count gives null, e.g. memberOf[5] on an entry
					// with three groups.
					value = prop.PropertyName.Equals("path", StringComparison.InvariantCultureIgnoreCase) ? item.Path : 
						item.Properties[prop.PropertyName].Count>prop.SingleValueIndex ? item.Properties[prop.PropertyName][prop.SingleValueIndex] : null;
					value = TryResolveSubPropertyValue(prop, query, value);
					break;

				case AggregationType.Count:
					// The raw number of values, never formatted.
					value = item.Properties[prop.PropertyName].Count;
					break;

				case AggregationType.All:
					var resultBuilder = "";
					// Each value is resolved and formatted on its own, then joined. For example,
					// three groups with separator ", " give "A, B, C".
					foreach (var rawValue in item.Properties[prop.PropertyName])
					{
						value = TryResolveSubPropertyValue(prop, query, rawValue);
						// The separator goes before every value except while the text is still
						// empty. A first value that formats to "" therefore gets no separator
						// after it.
						resultBuilder += (resultBuilder.Length > 0 ? prop.ValueSeparator : "") + value;
					}
					value = resultBuilder;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return value;
		}

		/// <summary>
		/// Tries to resolve value of actual property
		/// </summary>
		/// <param name="prop">The property.</param>
		/// <param name="query">The query.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private static object TryResolveSubPropertyValue(AdPropertyInfo prop, QueryInformation query, object value)
		{
			// Without dots the value is formatted under its own attribute name. With dots,
			// formatting happens inside the chain under the sub-property names.
			if (prop.SubProperties.Length== 0)
			{
				value = FormatterFactory.TryFormat(prop.PropertyName, value, prop.ValueSeparator);
			}
			else
			{
				value = TryGetSubProperty(value, prop, 0, query);
			}
			return value;
		}

		/// <summary>
		/// Tries to resolve subproperties
		/// </summary>
		/// <param name="currentValue">The current value.</param>
		/// <param name="prop">The prop.</param>
		/// <param name="currentSubProperty">The current sub property.</param>
		/// <param name="query">The query.</param>
		/// <returns></returns>
		private static object TryGetSubProperty(object currentValue, AdPropertyInfo prop, int currentSubProperty, QueryInformation query)
		{
			// A null or empty link ends the chain and is returned unformatted.
			if (currentValue == null || string.Empty.Equals(currentValue))
			{
				return currentValue;
			}

			var subProp = prop.SubProperties[currentSubProperty];

			// The current value is taken as the distinguished name of another entry. It is looked
			// up with the same connection and credentials, and at most one result is asked for.
			var subQuery = new QueryInformation
							   {
								   Query = string.Format(@"(&(distinguishedName={0}))", EscapeFilterValue(currentValue)),
								   PropertiesToLoad = new[] { new AdPropertyInfo(subProp.PropertyName) },
								   LdapConnectionString = query.LdapConnectionString,
								   Username = query.Username,
								   Password = query.Password,
								   SizeLimit = 1
							   };

			// This is one extra directory search per value and per link. all(member.mail) over 100
			// members runs 100 searches.
			using (var res = new ActiveDirectoryExtractor().QueryActiveDirectory(subQuery))
			{
				if (res.Count == 0)
				{
					// If no entry has that name, the distinguished name itself is returned,
					// unformatted.
					return currentValue;
				}

				var searchResult = res[0];

				currentValue = searchResult.Properties[subProp.PropertyName].Count > subProp.SingleValueIndex ? searchResult.Properties[subProp.PropertyName][subProp.SingleValueIndex] : null;
			}

			// The chain goes one level deeper only while a value was found and links remain.
			if (currentValue != null && currentSubProperty < prop.SubProperties.Length - 1)
			{
				currentValue = TryGetSubProperty(currentValue, prop, currentSubProperty + 1, query);
			}

			// Formatting runs at every level, innermost first. An outer level's formatter
			// therefore receives an already formatted value.
			currentValue = FormatterFactory.TryFormat(subProp.PropertyName, currentValue, prop.ValueSeparator);

			return currentValue;
		}

		/// <summary>
		/// Escapes a value for use inside an LDAP search-filter
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private static string EscapeFilterValue(object value)
		{
			var text = Convert.ToString(value);
			// The backslash must be replaced first; otherwise the escapes added afterwards would
			// be escaped again. Example: "a(b)" becomes "a\28b\29".
			return text.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
		}

		/// <summary>
		/// Gets my connection to AD.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns></returns>
		protected virtual DirectoryEntry GetAdConnection(QueryInformation query)
		{
			// An empty connection string gives a default DirectoryEntry; username and password are
			// ignored in that case.
			if (string.IsNullOrWhiteSpace(query.LdapConnectionString))
			{
				return new DirectoryEntry();
			}
			if (query.LdapConnectionString.StartsWith("ldap", false, System.Globalization.CultureInfo.InvariantCulture))
			{
				query.LdapConnectionString = "LDAP" + query.LdapConnectionString.Substring(4);
			}
			// The password is only passed along when a username is given.
			if (!string.IsNullOrWhiteSpace(query.Username))
			{
				return new DirectoryEntry(query.LdapConnectionString, query.Username, query.Password);
			}
			return new DirectoryEntry(query.LdapConnectionString);
		}
	}
}
