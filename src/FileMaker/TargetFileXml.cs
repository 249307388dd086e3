/*
 * Streams records into an indented ISO-8859-1 XML file. Init opens the root element, named from
 * the trimmed program name, with the Listenvariante as an attribute. Each WriteRecord adds one
 * Record element with a child per column, and Dispose closes the root before closing the writer.
 * EncodeLocalName escapes characters that are not allowed in element names.
 */
using System.Linq;
using System.Text;
using System.Xml;

namespace ELVAZO.NetworkClient.FileMaker
{
    /// <summary>
    /// XML, ISO-8859-1: the root named by the program with the list variant, an element a record, a child a column.
    /// </summary>
    public class TargetFileXml : ITargetFile
    {
        private XmlWriter writer;
        private string[] names;

        public void Init(string file, string programName, string listenvariante)
        {
            this.writer = XmlWriter.Create(file, new XmlWriterSettings() { Encoding = Encoding.GetEncoding("ISO-8859-1"), Indent = true });
            this.writer.WriteStartElement(XmlConvert.EncodeLocalName(programName.Trim()));
            this.writer.WriteAttributeString("Listenvariante", listenvariante);
        }

        public void WriteHeader(string[] titles, int[] lengths)
        {
            // Spaces become underscores first, so a title such as Art Nr gives Art_Nr rather than
            // an escaped space.
            this.names = titles.Select(x => XmlConvert.EncodeLocalName(x.Replace(' ', '_'))).ToArray();
        }

        public void WriteRecord(string[] values)
        {
            this.writer.WriteStartElement("Record");

            for (int i = 0; i < values.Length && i < this.names.Length; i++)
            {
                this.writer.WriteElementString(this.names[i], values[i].Trim());
            }

            this.writer.WriteEndElement();
        }

        public void Dispose()
        {
            if (this.writer != null)
            {
                this.writer.WriteEndElement();
                this.writer.Dispose();
            }
        }
    }
}
