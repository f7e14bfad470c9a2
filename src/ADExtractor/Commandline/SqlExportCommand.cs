/*
 * Adds the SQL export mode to the shared command flow of the base class, taking a required XML
 * configuration file and an optional database connection string on top of the common query
 * arguments. Export loads the configuration from that file, lets the command-line connection
 * string replace the one it holds, routes exporter log messages to the console depending on the
 * quiet switch, and passes the query and its results to a SqlExporter. The help text adds a usage
 * example and the database providers the exporter reports as registered.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CommandLineParser.Arguments;
using telsaTia.ADExtractor.Core;
using telsaTia.ADExtractor.Core.Exporters;
using telsaTia.ADExtractor.Core.Exporters.Sql;
using telsaTia.ADExtractor.Core.Extensions;
using telsaTia.ADExtractor.Properties;

namespace telsaTia.ADExtractor
{
	/// <summary>
	/// Provides SQL-Export functionality,
	/// </summary>
	class SqlExportCommand : ExportCommandBase
	{
		[FileArgument('i', "input", Description = "The config XML", 
			Example = "-i template.xml", 
			FileMustExist = true, Optional = false, FullDescription = "See the provided sample configuration files for reference")]
		public FileInfo ConfigFile;

		[ValueArgument(typeof(string), 'd', "db", Description = "An overriding database connection-string", Optional = true, 
			Example = "-d \"Data Source=.;Initial Catalog=master;Integrated Security=True\"")]
		public string DbConnectionString;

		/// <summary>
		/// Exports the specified queried data.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="result">The result.</param>
		/// <returns></returns>
		protected override bool Export(QueryInformation query, System.DirectoryServices.SearchResultCollection result)
		{
			var exporter = new SqlExporter {DontWarnUndeclaredParameters = Silent};
			// In quiet mode undeclared-parameter warnings are also switched off, and log lines
			// print only the message, without the severity.
			if (Silent)
			{
				exporter.LogMessage += (o, e) => Console.WriteLine(e.Message);
			}
			else
			{
				exporter.LogMessage += (o, e) => Console.WriteLine(Resources.LogMessageOutput, e.Severity, e.Message);
			}

			SqlExporterConfiguration cfg;
			using (var r = ConfigFile.OpenRead())
			{
				cfg = r.Load<SqlExporterConfiguration>();
			}

			// A missing or empty -d keeps the connection string read from the XML file; any other
			// value replaces it.
			if (!string.IsNullOrEmpty(DbConnectionString))
			{
				cfg.ConnectionString = DbConnectionString;
			}

			exporter.Export(query, result, cfg);
			// Failures surface as exceptions that Main catches, so this returns true whenever
			// Export returns.
			return true;
		}

		/// <summary>
		/// Returns simple examples for the user
		/// </summary>
		/// <returns></returns>
		public override string GetAdditionalHelpText()
		{
			// This instance is built only to list its registered database providers for the help
			// text.
			var exporter = new SqlExporter { DontWarnUndeclaredParameters = Silent };
			var fvi = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location);
			var content = string.Format(Resources.SimpleUsageExample,Path.GetFileName(fvi.FileName),
				@"SQL -i sql.xml -q ""(&(objectCategory=User)(initials=*))"" -f objectSID,displayName,Manager:manager.samAccountName,count(memberof)");
			content += string.Format(Resources.KnownSqlProviders, exporter.GetRegisteredDbProviders());
			return content;
		}
	}
}
