using System;
using System.Text;
using System.Xml.Serialization;

namespace telsaTia.ADExtractor.Core.Exporters.Csv
{
	/// <summary>
	/// Configuration for <see cref="CsvExporter"/> 
	/// </summary>
	public class CsvExporterConfiguration
	{
		public CsvExporterConfiguration()
		{
			this.Separator = ";";
			this.ValueEnquotation = ValueEnquotationType.None;
		}

		private string _separator;
		/// <summary>
		/// Seperator, Default: ';'
		/// </summary>
		public string Separator
		{
			// A null or empty separator falls back to ';', so the exporter never writes fields
			// with no separator.
			get
			{
				if (!String.IsNullOrEmpty(_separator))
					return _separator;
				return ";";
			}
			set { _separator = value; }
		}

		/// <summary>
		/// Filepath, where to place output, if not stdout
		/// </summary>
		public string OutputFilename { get; set; }

		/// <summary>
		/// Value enquotation
		/// </summary>
		/// <seealso cref="ValueEnquotationType"/>
		public ValueEnquotationType ValueEnquotation { get; set; }

		/// <summary>
		/// The encoding
		/// </summary>
		public string Encoding { get; set; }

		/// <summary>
		/// A blank name gives Encoding.Default. Any other value is resolved by
		/// Encoding.GetEncoding, which throws for unknown names.
		/// </summary>
		public Encoding EncodingParsed
		{
			get
			{
				if (String.IsNullOrWhiteSpace(Encoding))
					return System.Text.Encoding.Default;
				
				return global::System.Text.Encoding.GetEncoding(Encoding);
			}
		}
	}
}
