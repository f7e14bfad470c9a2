/*
 * Writes directory search results as delimited text: a header row of "Path" plus the requested
 * property names, then one row per result with its path and the first value of each property.
 * Export first resolves the separator and the output writer from the configuration. Every field
 * then goes through CsvEncode, which appends the separator, so each line ends with one. Output
 * goes to the named file, or else to DefaultStream or standard output, and only a file writer is
 * closed afterwards.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Security.Principal;

namespace telsaTia.ADExtractor.Core
{
    public class CsvExporter : ISearchResultExporter<CsvExporterConfiguration>
    {
        /// <summary>
        /// When set, receives the output in place of standard output if no file name is configured.
        /// </summary>
        internal Stream DefaultStream = null;

        public void Export(QueryInformation query, SearchResultCollection searchResults, CsvExporterConfiguration config)
        {
            if (config == null)
                config = new CsvExporterConfiguration();

            string separator = GetSeparator(config);

            StreamWriter writer;
            // True only for a file writer; a console or DefaultStream writer is flushed but left
            // open.
            bool closeWriter = GetOutputStream(config, out writer);
            try
            {
                writer.Write("Path{0}", separator);
                foreach (string exportedProperty in query.PropertiesToLoad)
                    writer.Write(CsvEncode(separator, exportedProperty));
                writer.WriteLine();

                foreach (SearchResult searchResult in searchResults)
                {
                    writer.Write(CsvEncode(separator, searchResult.Path));
                    foreach(string exportedProperty in query.PropertiesToLoad)
                        writer.Write(CsvEncode(separator, GetValue(searchResult, exportedProperty)));
                    writer.WriteLine();
                }
                writer.Flush();
            }
            finally
            {
                if (closeWriter)
                    writer.Close();
            }
        }

        protected internal virtual object GetValue(SearchResult item, string prop)
        {
            // A multi-valued property exports only its first value, and a missing or empty
            // property becomes an empty string.
            object value = item.Properties[prop].Count > 0 ? item.Properties[prop][0] : "";
            if (IsSidProperty(prop) && value is byte[])
                value = new SecurityIdentifier((byte[]) value, 0).Value;

            return value;
        }

        protected virtual bool IsSidProperty(string prop)
        {
            return prop.StartsWith("SID", StringComparison.InvariantCultureIgnoreCase) ||
                   prop.EndsWith("SID", StringComparison.InvariantCultureIgnoreCase);
        }

        private string CsvEncode(string separator, object value)
        {
            string text = value.ToString();
            // Quoting happens only when the separator occurs: with ";" the text a;b is written as
            // "a;b" followed by ";", while ab is written as ab followed by ";".
            if (text.Contains(separator))
                text = string.Format("\"{0}\"", text.Replace("\"", "\"\""));
            return string.Format("{0}{1}", text, separator);
        }

        private string GetSeparator(CsvExporterConfiguration config)
        {
            if (!string.IsNullOrEmpty(config.Separator))
                return config.Separator;

            return ";";
        }

        private bool GetOutputStream(CsvExporterConfiguration config, out StreamWriter writer)
        {
            writer = string.IsNullOrWhiteSpace(config.OutputFilename)
                         ? new StreamWriter(DefaultStream ?? Console.OpenStandardOutput(), config.EncodingParsed)
                         : new StreamWriter(config.OutputFilename, false, config.EncodingParsed);
            return !string.IsNullOrWhiteSpace(config.OutputFilename);
        }
    }
}
