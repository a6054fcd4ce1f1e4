/*
 * Hands each type attribute's value, located, to a rule set; bad XML is one located error.
 */
using System;
using System.IO;
using System.Xml;

namespace AppConfigVerifier
{
    public class ConfigScanner
    {
        /// <summary>
        /// Reads the source as XML and calls ruleSet once for each type attribute, passing its
        /// value and a zero-based start and end on one line. Malformed XML ends the scan with one
        /// error.
        /// </summary>
        public void Scan(GlobalContext context, string source, Action<string, Location, Location> ruleSet)
        {
            var reader = XmlReader.Create(new StringReader(source));
            var lineInfo = (IXmlLineInfo)reader;
            try
            {
                while (reader.Read())
                {
                    if (reader.MoveToAttribute("type") && reader.ReadAttributeValue())
                    {
                        var start = new Location(lineInfo.LineNumber - 1, lineInfo.LinePosition - 1);
                        ruleSet(reader.Value, start, start with { Column = start.Column + reader.Value.Length });
                    }
                }
            }
            catch (XmlException ex)
            {
                // The error is reported at a single point, with start equal to end.
                var location = new Location(ex.LineNumber - 1, ex.LinePosition - 1);
                context.Report(this, true, location, location, ex.Message);
            }
        }
    }
}
