using System.Collections.Generic;
using System.Linq;
using telsaTia.ADExtractor.Core.Formatters;
using System;
using System.Text.RegularExpressions;
namespace telsaTia.ADExtractor.Core
{
	/// <summary>
	/// Property info for AD-Properties
	/// </summary>
	public class AdPropertyInfo
	{
		/// <summary>
		/// The regular expression for display-names and aggregation-properties
		/// </summary>
		private static readonly Regex DisplayNameRegex = new Regex(@"(?ixn)^((?<displayName>.+?)[:=])(?<expression>.+)$", RegexOptions.Compiled);

		/// <summary>
		/// The regular expression for aggregator-expressions
		/// </summary>
		private static readonly Regex AggregatorRegex = new Regex(@"(?ixn)^(?<aggregator>[^(]+)\((?<propertyName>[^)]+)\)$", RegexOptions.Compiled);

		/// <summary>
		/// Backing field for <see cref="PropertyName"/>
		/// </summary>
		private string _propertyName;

		/// <summary>
		/// Initializes a new instance of the <see cref="AdPropertyInfo" /> class.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		public AdPropertyInfo(string propertyName)
		{
			// A chained assignment yields the assigned value, so DisplayName keeps the raw text,
			// e.g. "manager.memberOf[2]". The setter parses only PropertyName.
			DisplayName = PropertyName = propertyName;
			ValueSeparator = "|";
		}

		/// <summary>
		/// Parses the specified properties.
		/// </summary>
		/// <param name="properties">The properties.</param>
		/// <returns></returns>
		public static AdPropertyInfo[] Parse(params string[] properties)
		{
			var result = new List<AdPropertyInfo>(properties.Length);
			result.AddRange(properties.Select(Parse));
			return result.ToArray();
		}

		/// <summary>
		/// Parses the specified property.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <returns></returns>
		public static AdPropertyInfo Parse(string property)
		{
			var result = new AdPropertyInfo(property);

			Match match = DisplayNameRegex.Match(property);

			bool hasDisplayName = false;
			if (match.Success)
			{
				// Each PropertyName assignment re-parses dots and index, resetting SubProperties
				// and SingleValueIndex. The assignment below then replaces this one.
				property = result.PropertyName = match.Groups["expression"].Value;
				result.DisplayName = match.Groups["displayName"].Value;
				hasDisplayName = true;
			}

			match = AggregatorRegex.Match(property);
			if (match.Success)
			{
				AggregationType aggType;
				// Enum.TryParse also accepts numbers, so "2(x)" is read as Count.
				if (!Enum.TryParse(match.Groups["aggregator"].Value, true, out aggType))
				{
					throw new Exception(string.Format(Core.Properties.Resources.UnsupportedAggregation,
																				 match.Groups["aggregator"].Value, string.Join(", ", Enum.GetNames(typeof(AggregationType)))));
				}
				result.Aggregation = aggType;
			}
			// Dots inside the parentheses are still parsed, so all(member.mail) follows each
			// member.
			result.PropertyName = match.Success ? match.Groups["propertyName"].Value : property;

			if (!hasDisplayName)
			{
				// Without an explicit name, "count(memberOf)" is shown as "memberOf".
				result.DisplayName = result.PropertyName;
			}
			return result;
		}

		/// <summary>
		/// This is the actual property as found in AD
		/// </summary>
		/// <value>The name of the property.</value>
		public string PropertyName
		{
			get { return _propertyName; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}

				// The first part is this attribute; each further part is a link followed by
				// distinguished name. According to the tests, "manager.memberOf[2]" gives manager
				// with index 0 and memberOf with index 2.
				var splitted = value.Split('.');

				var ownDef = SubAdPropertyInfo.Parse(splitted[0]);

				_propertyName = ownDef.PropertyName;
				SingleValueIndex = ownDef.SingleValueIndex;

				if (splitted.Length == 1)
				{
					SubProperties = new SubAdPropertyInfo[0];
				}
				else
				{
					SubProperties = splitted.Skip(1).Select(SubAdPropertyInfo.Parse).ToArray();
				}
			}
		}
		/// <summary>
		/// This is the friendly name used in the export-file
		/// </summary>
		/// <value>The display.</value>
		public string DisplayName { get; set; }

		/// <summary>
		/// The aggregator-function to use when handling multi-value attributes, i.e. All='use all values', etc.
		/// </summary>
		/// <value>The aggregation.</value>
		public AggregationType Aggregation { get; set; }

		/// <summary>
		/// The value-separator to use for aggregation
		/// </summary>
		/// <value>The value-separator.</value>
		public string ValueSeparator { get; set; }

		/// <summary>
		/// Gets or sets the sub properties.
		/// </summary>
		/// <value>The sub properties.</value>
		public SubAdPropertyInfo[] SubProperties { get; set; }

		/// <summary>
		/// Zero-based index of the value used when not aggregating. GetValue returns null when the
		/// attribute has no value at that index.
		/// </summary>
		public int SingleValueIndex { get; set; }

		/// <summary>
		/// Forwards to <see cref="DisplayName"/>
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return DisplayName;
		}
	}
}
