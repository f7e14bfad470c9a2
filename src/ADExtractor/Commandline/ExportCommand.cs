/*
 * Runs the export from the command line: the attributed fields receive the parsed switches, and
 * Execute checks them, gets a password if needed, runs the LDAP query through
 * ActiveDirectoryExtractor and writes the results as CSV via CsvExporter. Execute returns 1 when
 * the query or field list is blank or no usable password results, and 0 after the export. A
 * username with neither a password nor an output file throws instead.
 */
using System;
using System.DirectoryServices;
using System.IO;
using CommandLineParser.Arguments;
using telsaTia.ADExtractor.Core;
using telsaTia.ADExtractor.Core.Exporters.Csv;

namespace telsaTia.ADExtractor
{
    public class ExportCommand
    {
        [FileArgument('o', "output", FileMustExist = false, Optional = true, Description = "leave blank, to export to the console, otherwise specify a filename", FullDescription = "", Example = "output.csv")]
        public FileInfo OutputFile;

        [ValueArgument(typeof (string), 'q', "query", Optional = false, Description = "LDAP query - must be in double-quotes!", FullDescription = "", Example = "\"(&(objectCategory=User)(initials=*))\"")]
        public string Query;

        [ValueArgument(typeof (string), 'f', "fields", Optional = false, DefaultValue = null, Description = "comma-separated list of properties", FullDescription = "", Example = "initials,givenname,sn,sAMAccountName,department")]
        public string PropertiesToLoad;

        [ValueArgument(typeof (string), 'e', "encoding", Optional = true, DefaultValue = "", Description = "a valid encoding", FullDescription = "", Example = "UTF-8, Windows-1252, etc.")]
        public string Encoding;

        [ValueArgument(typeof (string), 's', "sep", Optional = true, DefaultValue = ";", Description = "the separator to use", FullDescription = "", Example = ";")]
        public string Separator;

        [ValueArgument(typeof (string), 'c', "conn", Optional = true, Description = "an LDAP Connection-string", FullDescription = "", Example = "ldap://DC=mydomain,DC=com")]
        public string LdapConnectionString;

        [ValueArgument(typeof (string), 'u', "user", Optional = true, Description = "a valid user-name on the target server/domain", FullDescription = "", Example = "admin")]
        public string LdapUsername;

        [ValueArgument(typeof (string), 'p', "pwd", Optional = true, Description = "the password corresponding to the supplied LDAP username", FullDescription = "", Example = "myPassword")]
        public string LdapPassword;


        public int Execute()
        {
            var extractor = new ActiveDirectoryExtractor();

            // Both switches are required, and whitespace-only values also return 1.
            if (string.IsNullOrWhiteSpace(Query) || string.IsNullOrWhiteSpace(PropertiesToLoad))
                return 1;

            if (!EnsurePasswordIfUserSpecified())
                return 1;

            var queryInformation = new QueryInformation
            {
                Query = Query,
                PropertiesToLoad = AdPropertyInfo.Parse(PropertiesToLoad.Split(',')),
                LdapConnectionString = LdapConnectionString,
                Username = LdapUsername,
                Password = LdapPassword
            };
            SearchResultCollection results = extractor.QueryActiveDirectory(queryInformation);

            var resultExporter = new CsvExporter();
            // Separator and Encoding pass through as given; empty values fall back to ";" and the
            // system default encoding inside the exporter.
            resultExporter.Export(queryInformation, results, new CsvExporterConfiguration
            {
                Encoding = Encoding,
                OutputFilename = OutputFile == null ? null : OutputFile.FullName,
                Separator = Separator
            });
            return 0;
        }

        private bool EnsurePasswordIfUserSpecified()
        {
            // Without a username, no password is required.
            if (string.IsNullOrWhiteSpace(LdapUsername))
                return true;

            if (!string.IsNullOrWhiteSpace(LdapPassword))
                return true;

            // Without an output file, the CSV would go to the console; the password is not
            // prompted for, and an exception is thrown.
            if (OutputFile == null)
                throw new ApplicationException(Properties.Resources.SupplyPasswordInSwitchInNonInteractiveMode);

            Console.WriteLine(Properties.Resources.EnterPassword);
            while (true)
            {
                // Keys are read without echo, and each printable character is appended and shown
                // as an asterisk.
                ConsoleKeyInfo info = Console.ReadKey(true);
                if (info.Key == ConsoleKey.Enter)
                    break;

                // Control keys other than Backspace are ignored, and Backspace on an empty
                // password does nothing.
                if (char.IsControl(info.KeyChar))
                {
                    if (info.Key == ConsoleKey.Backspace && !string.IsNullOrEmpty(LdapPassword))
                    {
                        LdapPassword = LdapPassword.Remove(LdapPassword.Length - 1);
                        // Moves back, overwrites the last asterisk with a space and moves back
                        // again.
                        Console.Write("\b \b");
                    }
                    continue;
                }

                LdapPassword += info.KeyChar;
                Console.Write('*');
            }
            Console.WriteLine();

            // Entering nothing or only whitespace counts as no password, which makes Execute
            // return 1.
            return !string.IsNullOrWhiteSpace(LdapPassword);
        }
    }
}
