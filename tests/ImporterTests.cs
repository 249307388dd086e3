/*
 * Checks how the controller answers FILEREQUEST commands: a plain file, a Plus listing, an Excel
 * sheet turned into XML and a missing file. It also checks an ARCHIVE request that ends in a
 * warning. Request hooks the adapter at logon and reads the returned stream as text.
 */
using System.IO;
using ELVAZO.NetworkClient.Adapter;
using ELVAZO.NetworkClient.Model.Enums;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    public class ImporterTests : SessionTest
    {
        /// <summary>
        /// Runs a file request and gives the text of the stream that the controller answered with.
        /// </summary>
        private string Request(string file, string mode)
        {
            string answer = null;
            // The hook runs from the LoggedOn handler, so it binds to the adapter of the
            // controller Run creates; a null stream stays null, so a missing file differs from an
            // empty one.
            this.NewControllerHook = adapter => adapter.BinaryFileRequested += (s, e) => answer = e.BinaryStream == null ? null : new StreamReader(e.BinaryStream).ReadToEnd();
            this.Run("LOGON\nFILEREQUEST|" + file + "|" + mode + "\nEND|X\n", "", Login());
            return answer;
        }

        [Fact]
        public void PlainFileRequestReturnsTheFile()
        {
            File.WriteAllText(Path.Combine(this.Dir, "daten.txt"), "Inhalt");

            Assert.Equal("Inhalt", this.Request("daten.txt", "None"));
        }

        [Fact]
        public void PlusRequestListsTheFilesPlacedInTheWorkingDir()
        {
            File.WriteAllText(Path.Combine(this.Dir, "bild.jpg"), "jpg");
            string[] lines = this.Request("bild.jpg", "Plus").Split('\n');

            // A Plus line starts with the file name stem padded to ten columns, followed by the
            // full path of the file.
            Assert.StartsWith("bild      /", lines[0]);
            Assert.EndsWith("bild.jpg", lines[0].TrimEnd());
        }

        [Fact]
        public void ExcelRequestReturnsTheSheetAsXml()
        {
            File.Copy(Path.Combine("data", "small.xls"), Path.Combine(this.Dir, "small.xls"));

            Assert.Contains("<Row><Cell>Schraube</Cell><Cell>100</Cell></Row>", this.Request("small.xls", "MSExcel"));
        }

        [Fact]
        public void MissingFileReturnsNothing()
        {
            Assert.Null(this.Request("fehlt.txt", "None"));
            // Even a missing file is reported on the console, with a length of 0.
            Assert.Contains("BINARY fehlt.txt 0", this.Output.ToString());
        }

        [Fact]
        public void ArchiveRequestWithoutDdeEndsInTheWarning()
        {
            this.Run("LOGON\nARCHIVE|ARC 4711\nEND|X\n", "", Login());

            Assert.Equal(MessageType.Warning, this.View.Messages[0].MessageType);
            Assert.Contains("DDE", this.View.Messages[0].Text);
        }
    }
}
