/*
 * Holds the CSV output settings and turns the encoding name into an Encoding object.
 */
using System.Text;

namespace telsaTia.ADExtractor.Core
{
    public class CsvExporterConfiguration
    {
        public string Separator { get; set; }
        public string OutputFilename { get; set; }
        public string Encoding { get; set; }

        public Encoding EncodingParsed
        {
            get
            {
                // A blank name falls back to the system default, and an unknown name makes
                // GetEncoding throw.
                if (string.IsNullOrWhiteSpace(Encoding))
                    return System.Text.Encoding.Default;
                return System.Text.Encoding.GetEncoding(Encoding);
            }
        }
    }
}
