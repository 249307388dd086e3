/*
 * Drives list downloads through a whole session and checks the files they become. The lists are
 * fixed-width or tab-separated, saved as CSV, XLSX or raw data through the save dialog. One list
 * goes to a server-named XML target with no dialog, and one export fails. Each script sends a
 * DOWNLOAD block closed by ENDDOWNLOAD, and each test queues the logon answer plus, where a dialog
 * is expected, a save answer with its filter index.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using MiniExcelLibs;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    public class FileMakerTests : SessionTest
    {
        /// <summary>
        /// The header names each column with its width (6, 12, 9), and rows are cut at those
        /// widths, so "4711  Müller; AG    1234.50" yields 4711, "Müller; AG" and 1234.50 after
        /// trimming.
        /// </summary>
        private const string C_FIXED = "Kunde:6;Name:12;Umsatz:9\n4711  Müller; AG    1234.50\n4712  Beispiel      99.00\nENDDOWNLOAD\nEND|X\n";

        private string File(string name)
        {
            return Path.Combine(this.Dir, name);
        }

        [Fact]
        public void FixedListSavedAsCsv()
        {
            this.Run("LOGON\nDOWNLOAD|UMS010|010|\n" + C_FIXED, "", Login(), Save(this.File("liste.csv"), 1));

            // The semicolon inside the name forces quotes around that value, and the file is read
            // back as code page 1252.
            Assert.Equal(new[] { "Kunde;Name;Umsatz", "4711;\"Müller; AG\";1234.50", "4712;Beispiel;99.00" }, System.IO.File.ReadAllLines(this.File("liste.csv"), Encoding.GetEncoding(1252)));
            Assert.Equal(1, this.View.Dialogs.Single().FilterIndex);
        }

        [Fact]
        public void FixedListSavedAsXlsx()
        {
            this.Run("LOGON\nDOWNLOAD|UMS010|010|\n" + C_FIXED, "", Login(), Save(this.File("liste.xlsx"), 7));

            // useHeaderRow turns the first sheet row into the dictionary keys, leaving two data
            // rows; the amount keeps its trailing zeros as the text 99.00.
            var rows = MiniExcel.Query(this.File("liste.xlsx"), useHeaderRow: true).Cast<System.Collections.Generic.IDictionary<string, object>>().ToList();
            Assert.Equal(2, rows.Count);
            Assert.Equal("Müller; AG", rows[0]["Name"]);
            Assert.Equal("99.00", rows[1]["Umsatz"].ToString());
        }

        [Fact]
        public void TargetFileOfTheServerIsWrittenWithoutDialog()
        {
            // %lib% in the target path becomes the logon library ELVAZO, so the file is
            // ELVAZO.xml, its root takes the list name and the variant lands in the Listenvariante
            // attribute.
            this.Run("LOGON\nDOWNLOAD|UMS010|010|" + this.File("%lib%.xml") + "\n" + C_FIXED, "", Login());

            XElement root = XDocument.Load(this.File("ELVAZO.xml")).Root;
            Assert.Empty(this.View.Dialogs);
            Assert.Equal("UMS010", root.Name.LocalName);
            Assert.Equal("010", (string)root.Attribute("Listenvariante"));
            Assert.Equal("Müller; AG", (string)root.Elements().First().Element("Name"));
        }

        [Fact]
        public void VariableListSavedAsCsvWithCommas()
        {
            // Columns of this list are split at tabs instead of widths, and the comma in the name
            // is quoted because the output uses commas.
            this.Run("LOGON\nDOWNLOAD|UMS010|@V|\nKunde:6;Name:12\n4711\tMüller, AG\n4712\tBeispiel\nENDDOWNLOAD\nEND|X\n", "", Login(), Save(this.File("liste.csv"), 2));

            Assert.Equal(new[] { "Kunde,Name", "4711,\"Müller, AG\"", "4712,Beispiel" }, System.IO.File.ReadAllLines(this.File("liste.csv"), Encoding.GetEncoding(1252)));
        }

        [Fact]
        public void DataOnlyListSavedAsDat()
        {
            this.Run("LOGON\nDOWNLOAD|UMS010|@C|\n" + C_FIXED, "", Login(), Save(this.File("liste.dat"), 1));

            // Only the data rows are kept, and the shorter second row (25 characters) is padded to
            // the full width 6 + 12 + 9 = 27.
            Assert.Equal(new[] { "4711  Müller; AG    1234.50", "4712  Beispiel      99.00  " }, System.IO.File.ReadAllLines(this.File("liste.dat"), Encoding.GetEncoding(1252)));
            Assert.Equal("Alle Dateien (*.*)|*.*", this.View.Dialogs.Single().Filter);
        }

        [Fact]
        public void FailedExportShowsTheErrorAndTheDialogAgain()
        {
            this.Run("LOGON\nDOWNLOAD|UMS010|010|\n" + C_FIXED, "", Login(), Save(this.File("liste.accdb"), 6));

            // After the error message the dialog opens a second time with the failed file name
            // filled in.
            Assert.Contains("Die Datei konnte nicht exportiert werden", this.View.Messages.Single().Text);
            Assert.Equal(2, this.View.Dialogs.Count);
            Assert.Equal("liste.accdb", this.View.Dialogs[1].Filename);
        }
    }
}
