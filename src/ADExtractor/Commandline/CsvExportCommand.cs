using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Reflection;
using CommandLineParser.Arguments;
using telsaTia.ADExtractor.Core;
using telsaTia.ADExtractor.Core.Exporters;
using telsaTia.ADExtractor.Core.Exporters.Csv;
using telsaTia.ADExtractor.Properties;

namespace telsaTia.ADExtractor
{
	/// <summary>
	/// The Csv export command
	/// </summary>
	class CsvExportCommand : ExportCommandBase
	{
		#region Arguments

		/// <summary>
		/// Specify the output-file
		/// </summary>
		[FileArgument('o', "output", FileMustExist = false, Optional = true, 
			Description = "specify a filename",
			FullDescription = "leave blank, to export to the console",
			Example = "output.csv")]
		public FileInfo OutputFile;

		/// <summary>
		/// Specify the encoding to use when writing the output file
		/// </summary>
		[ValueArgument(typeof(string), 'e', "encoding", Optional = true, DefaultValue = "",
			Description = "a valid encoding",
			FullDescription = "",
			Example = "-e UTF-8, Windows-1252, etc.")]
		public string Encoding;

		/// <summary>
		/// The separator to use
		/// </summary>
		[ValueArgument(typeof(string), 's', "sep", Optional = true, DefaultValue = ";",
			Description = "the separator to use",
			FullDescription = "",
			Example = "-s ;")]
		public string Separator;

		/// <summary>
		/// The type of value enquotation to apply
		/// </summary>
		[EnumeratedValueArgument(typeof(ValueEnquotationType), 'v', "venqot", Optional = true, DefaultValue = ValueEnquotationType.None,
			Description = "the type of value-enquotation to use",
			FullDescription = "",
			Example = "-v {None|SingleQuotes|DoubleQuotes}",
			AllowedValues = "None,SingleQuotes,DoubleQuotes")]
		public ValueEnquotationType ValueEnquotation;
		#endregion

		/// <summary>
		/// Called before the LDAP-query will be performed.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns></returns>
		protected override bool OnBeforeRunQuery(QueryInformation query)
		{
			// A run without a username, or with a password already given, always proceeds. Execute
			// calls EnsurePasswordIfUserSpecified before this hook, so a blank password here means
			// no password was obtained.
			if (string.IsNullOrWhiteSpace(LdapUsername) || !string.IsNullOrWhiteSpace(LdapPassword))
			{
				return true;
			}

			// A username without a password is refused when output goes to the console, because no
			// output file was given.
			if (OutputFile == null)
			{
				throw new ApplicationException(Resources.SupplyPasswordInSwitchInNonInteractiveMode);
			}

			return true;
		}

		/// <summary>
		/// Returns simple examples for the user
		/// </summary>
		public override string GetAdditionalHelpText()
		{
			// Only the executable's file name is used, so the example shows the name the tool was
			// started under.
			var fvi = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location);
			return string.Format(Resources.SimpleUsageExample, Path.GetFileName(fvi.FileName),
				@"CSV -q ""(&(objectCategory=User)(initials=*))"" -f objectSID,displayName,Manager:manager.samAccountName,count(memberof)");
		}

		/// <summary>
		/// Exports the specified query data.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="result">The result.</param>
		/// <returns></returns>
		protected override bool Export(QueryInformation query, SearchResultCollection result)
		{
			var exporter = new CsvExporter();

			// With no output file, these log lines and the CSV rows both go to the console.
			exporter.LogMessage += (o, e) => Console.WriteLine(Resources.LogMessageOutput, e.Severity, e.Message);

			var config = new CsvExporterConfiguration
			{
				Encoding = Encoding,
				OutputFilename =  OutputFile != null ? OutputFile.FullName : null,
				Separator = Separator,
				ValueEnquotation = ValueEnquotation
			};

			exporter.Export(query, result, config);
			return true;
		}
}
}
