/*
 * Entry point that picks an export command by the first argument, binds the remaining arguments to
 * that command's attributed fields with CommandLineParser, and runs it. The chosen command is
 * created before parsing so its own help text and arguments appear in the usage output. The exit
 * code is the command's own result (0 or 1), -3 for command-line errors after showing usage, and
 * -4 for any other exception after trying to log it to a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using CommandLineParser.Arguments;
using CommandLineParser.Exceptions;
using telsaTia.ADExtractor.Core.Extensions;
using Resources = telsaTia.ADExtractor.Properties.Resources;

namespace telsaTia.ADExtractor
{
	/// <summary>
	/// Program-Class
	/// </summary>
	class Program
	{
		/// <summary>
		/// Entry-Point
		/// </summary>
		/// <param name="args">The args.</param>
		/// <returns></returns>
		static int Main(string[] args)
		{
			var fvi = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location);

			var parser = new CommandLineParser.CommandLineParser
			{
				ShowUsageHeader = string.Format("\n\n\n### {0} V. {1} ####################\n", fvi.ProductName, fvi.ProductVersion),
				ShowUsageFooter = "",
				AcceptSlash = true, 
				ShowUsageOnEmptyCommandline = false, 
				CheckMandatoryArguments = true,
				IgnoreCase = true,
				AcceptEqualSignSyntaxForValueArguments = true
			};

			try
			{
				string[] effectiveArgs;
				var cmd = GetExporter(args, out effectiveArgs);
				// The command's help text goes ahead of the existing footer; since the footer
				// starts empty, only the help text remains.
				parser.ShowUsageFooter = Prepend(cmd.GetAdditionalHelpText(), parser.ShowUsageFooter);
				parser.ExtractArgumentAttributes(cmd);

				// This tests the original args, so "/?" in any position or no arguments at all
				// ends in the usage branch below with exit code -3.
				if (args.Any(a => a == @"/?") || args.Length == 0)
				{
					throw new CommandLineException(string.Format(Resources.InvalidCommandlineArgs, String.Join("|",RegisteredExporters.Keys), Path.GetFileName(fvi.FileName)));
				}

				parser.ParseCommandLine(effectiveArgs);

				if (!cmd.Silent)
				{
					Console.WriteLine(parser.ShowUsageHeader);
				}

				var exitCode = cmd.Execute();

				// A failing command, such as a declined password prompt, gets the parsed arguments
				// echoed to help the user see what was used.
				if (exitCode != 0)
				{
					parser.ShowParsedArguments();
				}

				return exitCode;
			}
			catch (CommandLineException cex)
			{
				parser.ShowUsage();
				Console.Error.WriteLine(Resources.ErrorMessageConsolePrefix, cex.Message);
				return -3;
			}
			catch (Exception ex)
			{
				TryWriteException(ex);

				Console.Error.WriteLine(Resources.ErrorMessageConsolePrefix, ex.Message);
				return -4;
			}
		}

		/// <summary>
		/// The registered exporters
		/// </summary>
		private static readonly Dictionary<string, Type> RegisteredExporters = new Dictionary<string, Type>()
		                                                                       {
		                                                                          {"CSV",typeof (CsvExportCommand)},
		                                                                          {"SQL",typeof(SqlExportCommand)}
		                                                                       };

		/// <summary>
		/// Prepends a string to an existing string with a newline separator
		/// </summary>
		/// <param name="stringToAdd"></param>
		/// <param name="existing"></param>
		/// <returns></returns>
		private static string Prepend(string stringToAdd, string existing)
		{
			if (!string.IsNullOrWhiteSpace(existing))
			{
				return stringToAdd + "\n" + existing;
			}

			return stringToAdd;
		}


		/// <summary>
		/// Attempts to save an exception to a logfile
		/// </summary>
		/// <param name="exception"></param>
		private static void TryWriteException(Exception exception)
		{
			// The name stamps day, month, two-digit year and time to the second, so two failures
			// in the same second share one file and the later overwrites it.
			var fi = new FileInfo(string.Format("error_{0:ddMMyyHHmmss}.log", DateTime.Now));
			try
			{
				var content = ExceptionToString(exception);
				File.WriteAllText(fi.FullName, content);
				Console.WriteLine(Resources.ErrorLoggedTo, fi.FullName);
			}
			catch (Exception logex)
			{
				// A failure to write the log is only reported; Main still prints the original
				// error and returns -4.
				Console.WriteLine(Resources.ErrorCreatingErrorLog, fi.FullName, logex.Message);
			}
		}

		/// <summary>
		/// Writes the exception and its data to a string
		/// </summary>
		/// <param name="exception"></param>
		/// <returns></returns>
		private static string ExceptionToString(Exception exception)
		{
			StringBuilder str = new StringBuilder(1024);

			str.AppendLine(exception.ToString());
			str.AppendLine();

			foreach (var key in exception.Data.Keys)
			{
				// Each entry of the exception's Data dictionary is written tab-indented as "key:
				// value", followed by a blank line.
				str.AppendFormat("\t{0}: {1}", key, exception.Data[key]);
				str.AppendLine();
				str.AppendLine();
			}
			return str.ToString();
		}

		/// <summary>
		/// Gets the exporter.
		/// </summary>
		/// <param name="args">The args.</param>
		/// <param name="effectiveArgs"></param>
		/// <returns></returns>
		/// <exception cref="CommandLineException"></exception>
		private static ExportCommandBase GetExporter(string[] args, out string[] effectiveArgs)
		{
			// Without a command name the first registered entry is used and all arguments pass
			// through unchanged.
			var first = RegisteredExporters.First();
			var exporterType = first.Value;
			effectiveArgs = args;

			// A first argument not starting with '-' or '/' is taken as the command name; for "csv
			// -q x" it becomes "CSV" and only "-q x" is parsed further.
			if (args.Length > 0 && !new[] {'-', '/'}.Any(c => c == args[0][0]))
			{
				// Upper-casing makes command names case-insensitive against the upper-case
				// dictionary keys.
				var potentialExporter = args[0].ToUpper();
				if (!RegisteredExporters.ContainsKey(potentialExporter))
				{
					throw new CommandLineException(String.Format(Resources.UnknownExporter,
						String.Join(", ", RegisteredExporters.Keys)));
				}
				exporterType = RegisteredExporters[potentialExporter];
				effectiveArgs = args.Skip(1).ToArray();
			}

			// Each registered type needs a parameterless constructor and must derive from
			// ExportCommandBase for this cast.
			return (ExportCommandBase) Activator.CreateInstance(exporterType);
		}
	}
}
