/*
 * Writes directory search results as delimited text to the configured output file, or else to
 * DefaultStream or standard output. Export gets a writer and an is-file flag from GetOutputStream.
 * It writes a header row of property display names plus a Path column, then one row per search
 * result. Each value is passed through CsvEncode, which appends the separator to the value it
 * encodes. The writer is flushed at the end but closed only when it was opened on a file.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using telsaTia.ADExtractor.Core;
using telsaTia.ADExtractor.Core.Extensions;
using telsaTia.ADExtractor.Core.Formatters;

namespace telsaTia.ADExtractor.Core.Exporters.Csv
{
	/// <summary>
	/// Csv Export provider
	/// </summary>
	public class CsvExporter : ExporterBase<CsvExporterConfiguration>
	{
		/// <summary>
		/// Output goes here instead of standard output when set, but only if no OutputFilename is
		/// configured.
		/// </summary>
		internal Stream DefaultStream = null;

		/// <summary>
		/// Performs the export
		/// </summary>
		/// <param name="query">The used query (needed for property info)</param>
		/// <param name="searchResults">Results of the search</param>
		/// <param name="config">The Csv configuration</param>
		public override void Export(QueryInformation query, SearchResultCollection searchResults, CsvExporterConfiguration config)
		{
			// A null configuration falls back to defaults: separator ';', no enquotation, default
			// encoding and no output file.
			if (config == null)
				config = new CsvExporterConfiguration();

			StreamWriter writer;
			// fileOutput is true only when the writer was opened on a file, and the finally block
			// uses it to decide whether to close the writer.
			var fileOutput = GetOutputStream(config, out writer);

			try
			{
				foreach (var prop in query.PropertiesToLoad)
					writer.Write(CsvEncode(config, prop.DisplayName));

				// Path comes after all configured properties, in the header and in every row, so
				// the columns line up.
				writer.Write(CsvEncode(config, "Path"));
				writer.WriteLine();

				foreach (SearchResult searchResult in searchResults)
				{
					foreach (var prop in query.PropertiesToLoad)
						writer.Write(CsvEncode(config, ActiveDirectoryExtractor.GetValue(searchResult, prop, query)));

					writer.Write(CsvEncode(config, searchResult.Path));
					writer.WriteLine();
				}

				writer.Flush();
			}
			finally
			{
				// Closing a StreamWriter also closes its underlying stream, so writers over
				// DefaultStream or standard output are left open.
				if (fileOutput)
				{
					writer.Close();
				}
			}
		}

		private string CsvEncode(CsvExporterConfiguration config, object value)
		{
			if (value == null)
				return string.Empty;

			var strValue = value.ToString();

			var type = config.ValueEnquotation;
			// With no enquotation configured, a value containing the separator is switched to
			// double quotes so it stays one field; e.g. with ';' the value a;b is written as
			// "a;b";
			if (type == ValueEnquotationType.None)
			{
				if (strValue.Contains(config.Separator))
					type = ValueEnquotationType.DoubleQuotes;
			}

			switch (type)
			{
				case ValueEnquotationType.None:
					return string.Format("{0}{1}", strValue, config.Separator);

				// Embedded quote characters are doubled, e.g. O'Neil becomes 'O''Neil'; and the
				// same is done for double quotes below.
				case ValueEnquotationType.SingleQuotes:
					return string.Format("{2}{0}{2}{1}", strValue.Replace("'", "''"), config.Separator, "'");

				case ValueEnquotationType.DoubleQuotes:
					return string.Format("{2}{0}{2}{1}", strValue.Replace("\"", "\"\""), config.Separator, '"');

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private bool GetOutputStream(CsvExporterConfiguration config, out StreamWriter writer)
		{
			// Opening the file with append set to false overwrites any existing file.
			writer = !String.IsNullOrWhiteSpace(config.OutputFilename) ?
				new StreamWriter(config.OutputFilename, false, config.EncodingParsed) :
				new StreamWriter(DefaultStream ?? Console.OpenStandardOutput(), config.EncodingParsed);

			return !String.IsNullOrWhiteSpace(config.OutputFilename);
		}
	}
}
