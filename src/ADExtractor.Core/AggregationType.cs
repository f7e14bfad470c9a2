namespace telsaTia.ADExtractor.Core
{
	/// <summary>
	/// Aggregator-function of an <see cref="AdPropertyInfo"/>, i.e. 'count(memberOf)'
	/// </summary>
	public enum AggregationType
	{
		/// <summary>
		/// No aggregation: the (single) value of the attribute
		/// </summary>
		None,

		/// <summary>
		/// The exact value specified
		/// </summary>
		Literal,

		/// <summary>
		/// The number of entries found in the attribute
		/// </summary>
		Count,

		/// <summary>
		/// All entries of the attribute, separated by the value-separator
		/// </summary>
		All
	}
}
