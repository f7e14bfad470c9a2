namespace telsaTia.ADExtractor.Core.Formatters
{
	/// <summary>
	/// Formats the raw value of an AD attribute for export.
	/// </summary>
	public interface IFormatter
	{
		/// <summary>
		/// Formats the value of the given attribute
		/// </summary>
		/// <param name="attributeName">Name of the attribute</param>
		/// <param name="value">The raw value, as returned by AD</param>
		/// <param name="valueSeparator">Separator for multiple values</param>
		/// <returns>The formatted value</returns>
		string Format(string attributeName, object value, string valueSeparator);

		/// <summary>
		/// Whether this formatter handles the given attribute
		/// </summary>
		/// <param name="attributeName">Name of the attribute</param>
		/// <returns></returns>
		bool CanFormat(string attributeName);
	}
}
