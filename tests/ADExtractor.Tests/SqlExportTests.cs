/*
 * Exercises the SQL exporter through configuration files written per test: an unknown provider, a
 * failing command with and without continueOnError, and loading the configuration from XML. RunSql
 * writes the configuration into the runner's work directory and starts the SQL exporter on the
 * three users, exporting only cn.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using telsaTia.ADExtractor.Core.Exporters.Sql;
using telsaTia.ADExtractor.Core.Extensions;
using Xunit;

namespace telsaTia.ADExtractor.Tests
{
	/// <summary>
	/// The branches of the SQL export
	/// </summary>
	public class SqlExportTests
	{
		/// <summary>
		/// configAttributes are pasted into the root element and commandText into CommandText.
		/// Extra args go after the fixed ones.
		/// </summary>
		private static ProgramRunner RunSql(string configAttributes, string commandText, params string[] args)
		{
			var run = new ProgramRunner();
			File.WriteAllText(run.File("config.xml"), string.Format(
				"<SqlExporterConfiguration {0}><ConnectionString>Data Source={1}</ConnectionString><CommandText>{2}</CommandText></SqlExporterConfiguration>",
				configAttributes, run.File("ad.db"), commandText));
			return run.Run(new[] { "SQL", "-i", run.File("config.xml"), "-q", "(objectClass=inetOrgPerson)", "-f", "cn", "-c", ProgramRunner.Connection }.Concat(args).ToArray());
		}

		[Fact]
		public void UnknownProviderListsTheRegisteredOnes()
		{
			// Failing to find the provider is a runtime error, not a usage error, and the message
			// lists the providers that are registered.
			var run = RunSql("providerName=\"Nope\"", "SELECT 1");

			Assert.Equal(ProgramRunner.ErrorExitCode, run.ExitCode);
			Assert.Contains("The ADO.NET provider 'Nope' was not found. Registered providers:", run.Error);
			Assert.Contains("Mono Sqlite Provider (Mono.Data.Sqlite)", run.Error);
		}

		[Fact]
		public void FailingCommandStopsUnlessContinueOnError()
		{
			// Only cn is exported, so @undeclared has no value, and the table does not exist, so
			// every execution fails.
			const string insert = "INSERT INTO Missing (cn, x) VALUES (@cn, @undeclared)";
			var stopped = RunSql("providerName=\"Mono.Data.Sqlite\"", insert);
			var continued = RunSql("providerName=\"Mono.Data.Sqlite\" continueOnError=\"true\"", insert, "--quiet");

			Assert.Equal(ProgramRunner.ErrorExitCode, stopped.ExitCode);
			// The warning about a parameter without a field appears without --quiet; the continued
			// run passes --quiet and shows no warning.
			Assert.Contains("[Warning] Parameter '@undeclared' is used in the command text", stopped.Output);
			// Without continueOnError the export stops at the first failing row, so the database
			// error appears exactly once.
			Assert.Single(Regex.Matches(stopped.Output, "no such table: Missing"));
			var log = File.ReadAllText(Directory.GetFiles(stopped.WorkDir, "error_*.log").Single());
			// The log holds the failing row's parameters as DECLARE/SET statements, followed by
			// the command text.
			Assert.Contains("DECLARE @cn varchar(13); SET @cn = 'Carol Chief';", log);
			Assert.Contains(insert, log);

			Assert.Equal(0, continued.ExitCode);
			Assert.DoesNotContain("@undeclared", continued.Output);
			// With continueOnError every row is tried, giving one failure for each of the three
			// users and exit code 0.
			Assert.Equal(3, Regex.Matches(continued.Output, "no such table: Missing").Count);
		}

		[Fact]
		public void ConfigurationLoadsWithAttributesAndElements()
		{
			// providerName, commandType and continueOnError are read as attributes of the root,
			// ConnectionString and CommandText as child elements.
			const string xml = "<SqlExporterConfiguration providerName=\"Mono.Data.Sqlite\" commandType=\"StoredProcedure\" continueOnError=\"true\">"
				+ "<ConnectionString>Data Source=x.db</ConnectionString><CommandText>ExportUser</CommandText></SqlExporterConfiguration>";

			// The Load<T> extension builds the configuration object from the XML stream.
			var config = new MemoryStream(Encoding.UTF8.GetBytes(xml)).Load<SqlExporterConfiguration>();

			Assert.Equal("Mono.Data.Sqlite", config.ProviderName);
			Assert.Equal(System.Data.CommandType.StoredProcedure, config.CommandType);
			Assert.True(config.ContinueOnError);
			Assert.Equal("Data Source=x.db", config.ConnectionString);
			Assert.Equal("ExportUser", config.CommandText);
		}
	}
}
