using System.Text.RegularExpressions;

namespace telsaTia.ADExtractor.Core
{
	/// <summary>
	/// Configures the extraction of lower level property info , such as array elements, nested attributes, etc.
	/// </summary>
	public class SubAdPropertyInfo
	{
		/// <summary>
		/// Used by Parse, which fills the properties itself.
		/// </summary>
		protected SubAdPropertyInfo()
		{			
		}

		public SubAdPropertyInfo(string propertyName)
		{
			PropertyName = propertyName;
		}

		public SubAdPropertyInfo(string propertyName, int singleValueIndex)
		{
			PropertyName = propertyName;
			SingleValueIndex = singleValueIndex;
		}

		public string PropertyName { get; set; }

		/// <summary>
		/// 0 when no index is given, so "memberOf" and "memberOf[0]" parse alike.
		/// </summary>
		public int SingleValueIndex { get; set; }

		/// <summary>
		/// The name is everything before the first '[', followed by an optional decimal index. Text
		/// after ']' is ignored. "memberOf[3]" gives memberOf and 3.
		/// </summary>
		private static readonly Regex SubElementRegex = new Regex(
			@"(?ixn)^(?<propertyName>[^\[]+)(\[(?<valueIdx>\d+)\])?", RegexOptions.Compiled
			);

		/// <summary>
		/// Parses a property specification such as 'memberOf[3]' into the property name and
		/// the optional index of a single value.
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		public static SubAdPropertyInfo Parse(string property)
		{
			// An empty input or one starting with '[' does not match, which leaves PropertyName
			// empty. An index too large for int makes int.Parse throw.
			var match = SubElementRegex.Match(property);
			var ret = new SubAdPropertyInfo
			{
				PropertyName = match.Groups["propertyName"].Value
			};

			if (match.Groups["valueIdx"].Success)
				ret.SingleValueIndex = int.Parse(match.Groups["valueIdx"].Value);

			return ret;
		}
	}
}
