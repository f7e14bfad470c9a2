namespace telsaTia.ADExtractor.Core.Exporters.Csv
{
	/// <summary>
	/// How the <see cref="CsvExporter"/> encloses values
	/// </summary>
	public enum ValueEnquotationType
	{
		/// <summary>
		/// No quotes, but double quotes for a value containing the separator
		/// </summary>
		None,

		/// <summary>
		/// 'value'
		/// </summary>
		SingleQuotes,

		/// <summary>
		/// "value"
		/// </summary>
		DoubleQuotes
	}
}
