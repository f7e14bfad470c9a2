/*
 * Starts the built ADExtractor.exe under mono as a separate process and records its exit code,
 * standard output and standard error. Each instance owns a fresh temporary working directory,
 * where output files and error logs land. RunAtTerminal wraps the same call in script so that the
 * program sees a terminal and can prompt for input. Run and RunAtTerminal both return the runner
 * itself, so a test can start a run and read its results in one expression.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace telsaTia.ADExtractor.Tests
{
	/// <summary>
	/// Runs ADExtractor.exe under mono, in a working directory of its own, against the directory stand-in (stubs/ldap)
	/// </summary>
	public class ProgramRunner
	{
		public const string Connection = "LDAP://127.0.0.1:3890/dc=example,dc=test";
		public const string BindUser = "cn=admin,dc=example,dc=test";
		/// <summary>
		/// Exit codes the tests expect for usage errors and for runtime errors.
		/// </summary>
		public const int UsageExitCode = 256 - 3;
		public const int ErrorExitCode = 256 - 4;

		private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ADExtractor.exe");

		/// <summary>
		/// Created once per instance by the field initializer, with a GUID in the name, so parallel
		/// tests never share files.
		/// </summary>
		public readonly string WorkDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "adextractor-" + Guid.NewGuid().ToString("N"))).FullName;

		public int ExitCode;
		public string Output;
		public string Error;

		public ProgramRunner Run(params string[] args)
		{
			return Start("mono", new[] { Exe }.Concat(args), null);
		}

		/// <summary>
		/// Runs the program at a terminal (script), typing the given keys
		/// </summary>
		public ProgramRunner RunAtTerminal(string typed, params string[] args)
		{
			// The arguments are single-quoted for the shell that script starts, then the whole
			// command is passed to script as a single argument.
			var command = "mono " + string.Join(" ", new[] { Exe }.Concat(args).Select(a => "'" + a + "'"));
			// script -q suppresses its banner, -e returns the child's exit code and -c runs the
			// command. /dev/null discards the session recording, and the typed keys reach the
			// program through the pseudo-terminal.
			return Start("script", new[] { "-qec", command, "/dev/null" }, typed);
		}

		private ProgramRunner Start(string fileName, IEnumerable<string> args, string typed)
		{
			// ProcessStartInfo takes a single argument string, so each argument is wrapped in
			// double quotes with inner double quotes backslash-escaped. This keeps values
			// containing spaces or ';' as one argument.
			var info = new ProcessStartInfo(fileName, string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = WorkDir
			};
			using (var process = Process.Start(info))
			{
				process.StandardInput.Write(typed ?? "");
				// Closing stdin gives the program end-of-input after the typed text, so a prompt
				// cannot wait forever.
				process.StandardInput.Close();
				// Standard error is read asynchronously while standard output is read to the end,
				// so a full error pipe cannot block the child while the test waits on output.
				var error = process.StandardError.ReadToEndAsync();
				Output = process.StandardOutput.ReadToEnd();
				Error = error.Result;
				process.WaitForExit();
				ExitCode = process.ExitCode;
			}
			return this;
		}

		public string File(string name)
		{
			return Path.Combine(WorkDir, name);
		}
	}
}
