/*
 * Runs ADExtractor.exe end to end against the directory server and checks exit codes, console
 * output, written files and error logs. Each case starts its own ProgramRunner, so files and logs
 * of one run never show up in another. The user filter below matches three entries, and the
 * expected line and row counts rely on that.
 */
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace telsaTia.ADExtractor.Tests
{
	/// <summary>
	/// ADExtractor.exe, run as a user starts it
	/// </summary>
	public class ProgramTests
	{
		private const string Users = "(objectClass=inetOrgPerson)";
		/// <summary>
		/// Expected Path column of the first user in cn order; CsvToFile derives another user's
		/// path from it by swapping the cn.
		/// </summary>
		private const string AlicePath = "ldap://127.0.0.1:3890/cn=Alice Admin,ou=Users,dc=example,dc=test";

		[Fact]
		public void CsvToConsole()
		{
			// The exporter name comes first, then -q filter, -f field list and -c connection.
			var run = new ProgramRunner().Run("CSV", "-q", Users, "-f", "cn,displayName", "-c", ProgramRunner.Connection);

			Assert.Equal(0, run.ExitCode);
			// After the requested fields a Path column is always appended, and every line ends
			// with the separator.
			Assert.Contains("cn;displayName;Path;", run.Output);
			Assert.Contains("Alice Admin;Alice Admin;" + AlicePath + ";", run.Output);
			// Under the default enquotation only a value containing the separator is wrapped in
			// double quotes.
			Assert.Contains("Bob Builder;\"Builder; Bob\";", run.Output);
			// One header line plus one line for each of the three users.
			Assert.Equal(4, run.Output.Split('\n').Count(l => l.Contains(";")));

			var tabbed = new ProgramRunner().Run("CSV", "-q", Users, "-f", "cn,displayName", "-c", ProgramRunner.Connection, "-s", "\t");
			Assert.Contains("cn\tdisplayName\tPath\t", tabbed.Output);
		}

		[Fact]
		public void CsvToFile()
		{
			var run = new ProgramRunner();
			// --quiet leaves standard output empty. With ',' as separator and single quotes around
			// every value, the value containing ';' needs no further quoting, and -e UTF-16 is
			// read back with Encoding.Unicode.
			run.Run("CSV", "-q", Users, "-f", "cn,displayName", "-c", ProgramRunner.Connection, "--quiet",
				"-o", run.File("out.csv"), "-s", ",", "-v", "SingleQuotes", "-e", "UTF-16");

			Assert.Equal(0, run.ExitCode);
			Assert.Equal("", run.Output);
			var lines = File.ReadAllLines(run.File("out.csv"), Encoding.Unicode);
			Assert.Equal("'cn','displayName','Path',", lines[0]);
			Assert.Equal("'Bob Builder','Builder; Bob','" + AlicePath.Replace("Alice Admin", "Bob Builder") + "',", lines[3]);
		}

		[Fact]
		public void FieldExpressions()
		{
			// No exporter name is given, so CSV with ';' applies. -m sets the separator that all()
			// places between values.
			var run = new ProgramRunner().Run("-q", "(manager=*)", "-c", ProgramRunner.Connection, "-m", ", ",
				"-f", "Name:cn,Acct=sAMAccountName,count(memberOf),all(memberOf),Run=literal(42),memberOf[1],Manager:manager.sAMAccountName");

			Assert.Equal(0, run.ExitCode);
			// Count, all and index expressions take the attribute name as header; Manager follows
			// the manager reference to that entry's sAMAccountName.
			Assert.Contains("Name;Acct;memberOf;memberOf;Run;memberOf;Manager;Path;", run.Output);
			// The groups are listed as Admins, Staff, Sales, so count gives 3 and the zero-based
			// memberOf[1] gives Staff.
			Assert.Contains("Alice Admin;alice;3;cn=Admins,ou=Groups,dc=example,dc=test, cn=Staff,ou=Groups,dc=example,dc=test, cn=Sales,ou=Groups,dc=example,dc=test;"
				+ "42;cn=Staff,ou=Groups,dc=example,dc=test;carol;" + AlicePath + ";", run.Output);
		}

		[Fact]
		public void SizeLimit()
		{
			// -l 1 limits the search to one entry, so only the header and one data line remain.
			var run = new ProgramRunner().Run("-q", Users, "-f", "cn", "-c", ProgramRunner.Connection, "-l", "1", "--quiet");

			Assert.Equal(0, run.ExitCode);
			Assert.Equal(2, run.Output.Split('\n').Count(l => l.Contains(";")));
			Assert.Contains("Carol Chief;", run.Output);
		}

		[Fact]
		public void Credentials()
		{
			var withPassword = new ProgramRunner().Run("-q", Users, "-f", "cn", "-c", ProgramRunner.Connection, "-u", ProgramRunner.BindUser, "-p", "secret");
			// Without -p the program prompts at the terminal. The typed text ends in a carriage
			// return, which the terminal delivers as Enter.
			var asked = new ProgramRunner().RunAtTerminal("sec\tret\r", "-q", Users, "-f", "cn", "-c", ProgramRunner.Connection, "-u", ProgramRunner.BindUser);

			Assert.Equal(0, withPassword.ExitCode);
			Assert.Contains("Alice Admin;", withPassword.Output);
			Assert.Equal(0, asked.ExitCode);
			// script copies the terminal output, prompt included, to standard output.
			Assert.Contains("Enter password:", asked.Output);
			Assert.Contains("Alice Admin;", asked.Output);
		}

		[Fact]
		public void SqlExport()
		{
			var run = new ProgramRunner();
			var db = run.File("ad.db");
			// -d gives the connection string, pointing at a database file in the work directory;
			// sql.xml is read from the test output directory.
			run.Run("SQL", "-i", Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "sql.xml"), "-d", "Data Source=" + db, "-q", Users, "-f", "cn,sAMAccountName,displayName", "-c", ProgramRunner.Connection);

			Assert.Equal(0, run.ExitCode);
			var factory = DbProviderFactories.GetFactory("Mono.Data.Sqlite");
			using (var connection = factory.CreateConnection())
			{
				connection.ConnectionString = "Data Source=" + db;
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = "SELECT cn || '/' || sAMAccountName || '/' || displayName || '/' || path FROM Users ORDER BY cn";
				using (var reader = command.ExecuteReader())
				{
					// Exactly three rows, ordered by cn, so the first row belongs to the expected
					// user.
					Assert.True(reader.Read());
					Assert.Equal("Alice Admin/alice/Alice Admin/" + AlicePath, reader.GetString(0));
					Assert.True(reader.Read());
					Assert.True(reader.Read());
					Assert.False(reader.Read());
				}
			}
		}

		[Fact]
		public void Errors()
		{
			var wrongPassword = new ProgramRunner().Run("-q", Users, "-f", "cn", "-c", ProgramRunner.Connection, "-u", ProgramRunner.BindUser, "-p", "wrong");
			var noServer = new ProgramRunner().Run("-q", Users, "-f", "cn", "-c", "LDAP://127.0.0.1:3891/dc=example,dc=test");
			var unknownExporter = new ProgramRunner().Run("XML", "-q", Users, "-f", "cn");
			var noQuery = new ProgramRunner().Run("CSV", "-f", "cn");

			// A bind failure exits with the error code, names the LDAP error on standard error and
			// writes exactly one error_*.log into the working directory.
			Assert.Equal(ProgramRunner.ErrorExitCode, wrongPassword.ExitCode);
			Assert.Contains("An error occurred: Invalid Credentials", wrongPassword.Error);
			Assert.Single(Directory.GetFiles(wrongPassword.WorkDir, "error_*.log"));
			Assert.Equal(ProgramRunner.ErrorExitCode, noServer.ExitCode);
			Assert.Contains("An error occurred: Connect Error", noServer.Error);
			Assert.Equal(ProgramRunner.UsageExitCode, unknownExporter.ExitCode);
			Assert.Contains("Don't know how to export to", unknownExporter.Error);
			// A missing mandatory argument prints the usage to standard output and the reason to
			// standard error.
			Assert.Equal(ProgramRunner.UsageExitCode, noQuery.ExitCode);
			Assert.Contains("-f, --fields", noQuery.Output);
			Assert.Contains("--query is mandatory", noQuery.Error);
		}

		[Fact]
		public void Help()
		{
			// "/?" asks for help. With an exporter name, the help shows that exporter's arguments:
			// the SQL help marks -i as mandatory, leaves out the CSV-only --venqot and lists the
			// registered ADO.NET providers.
			var csv = new ProgramRunner().Run("/?");
			var sql = new ProgramRunner().Run("sql", "/?");

			Assert.Equal(ProgramRunner.UsageExitCode, csv.ExitCode);
			Assert.Contains("### ADExtractor V. 1.0.0", csv.Output);
			Assert.Contains("-v, --venqot", csv.Output);
			Assert.Contains("[Dump] CSV -q", csv.Output);
			Assert.Equal(ProgramRunner.UsageExitCode, sql.ExitCode);
			Assert.Contains("-i, --input (mandatory)", sql.Output);
			Assert.DoesNotContain("--venqot", sql.Output);
			Assert.Contains("Mono Sqlite Provider (Mono.Data.Sqlite)", sql.Output);
		}
	}
}
