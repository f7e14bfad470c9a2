using System.Xml.Serialization;

namespace telsaTia.ADExtractor.Core.Exporters.Sql
{
	public class SqlExporterConfiguration
	{
		/// <summary>
		/// By default the provider is looked up by its display name and plain text is executed.
		/// </summary>
		public SqlExporterConfiguration()
		{
			this.ProviderName = "SqlClient Data Provider";
			this.CommandType = System.Data.CommandType.Text;
		}

		/// <summary>
		/// When true, failing rows are logged and skipped instead of aborting the export.
		/// </summary>
		[XmlAttribute("continueOnError")]
		public bool ContinueOnError { get; set; }

		[XmlAttribute("commandType")]
		public System.Data.CommandType CommandType { get; set; }

		[XmlAttribute("providerName")]
		public string ProviderName { get; set; }

		public string ConnectionString { get; set; }

		public string CommandText { get; set; }

		/// <summary>
		/// SqlServer sends special info messages (just if an sql connection is used). This can be effectively used for 
		/// debugging, but slowing execution. Set to <c>true</c> to disable such messages
		/// </summary>
		[XmlAttribute("suppressSqlInfoMessages")]
		public bool SuppressSqlInfoMessages { get; set; }
	}
}
