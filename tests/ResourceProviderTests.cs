/*
 * Covers what the client keeps or takes beyond the script: stored logon data, registered sessions,
 * a cached policy, server commands with variables, file copies, delayed downloads and cache
 * cleanup. Several tests call Run twice, relying on the shared View and on files the first run
 * left under Dir.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    public class ResourceProviderTests : SessionTest
    {
        [Fact]
        public void ManualLogonIsOfferedAtTheNextStart()
        {
            this.Run("LOGON\nEND|X\n", "", Login("MUELLER"));
            // This start has no answers queued, yet the login information given to the view must
            // name the user of the first run and hold one stored configuration.
            this.Run("END|X\n");

            Assert.Equal("MUELLER", this.View.LoginInformation.LastUsedConfiguration.LastUserId);
            Assert.Equal("MUELLER", this.View.LoginInformation.Configurations.Single().LastUserId);
        }

        [Fact]
        public void SecondClientTakesTheRegisteredSession()
        {
            this.Run("LOGON\nMASK|KUN001|M1\nSHOW\nEND|X\n", "", Login("MUELLER", "geheim"), Enter());
            string registrations = Path.Combine(this.Dir, "config", "ELVAZO", "Sessions");
            // The first run leaves exactly one registration file, renamed to 1.xml; the second run
            // must log on from it, so Login is called once across both runs and the stored
            // password comes back.
            File.Move(Directory.GetFiles(registrations).Single(), Path.Combine(registrations, "1.xml"));
            this.Run("LOGON\nEND|Y\n");

            Assert.Single(this.View.Calls, "Login");
            Assert.Equal("MUELLER", this.LoggedOnSession.LoginUserId);
            Assert.Equal("geheim", this.LoggedOnSession.LoginPassword);
        }

        [Fact]
        public void ReceivedPolicyIsCachedAndAppliedToTheNextMask()
        {
            // The policy arrives in the first session and shows only in the second. The P line
            // gives KUNDE MustNotBlank, a description padded to 31 columns and the default 4711.
            // The C line colours NAME, the F line puts FK04 first, the E line defines the external
            // program and the A line yields the item whose Befehl is UMS010-010.
            string policy = "POLICY\nW KUN001     M1\n" +
                "P KUNDE      NB " + "Kundennummer".PadRight(31) + "4711\n" +
                "C NAME       FFFFE0 000080 800000\n" +
                "F KUNDE      FK04\n" +
                "E " + "Anzeigen".PadRight(31) + "show %fldKUNDE% %mnemonic=S-F5%%top%\n" +
                "A Umsatz;Auswertung;UMS010;010\n" +
                "P FEHLT      NB\nENDPOLICY\n";
            this.Run("LOGON\n" + policy + "END|X\n", "", Login());
            this.Run("LOGON\nMASK|KUN001|M1\nFIELD|KUNDE|\nFIELDFUNCTION|FK02|Suchen\nFIELDFUNCTION|FK04|Liste\nFIELD|NAME|Muster\nSHOW\nEND|X\n", "", Login(), Enter());

            ScreenStructure screen = this.View.Screens.Single();
            ScreenField kunde = screen.Elements.FindScreenField(x => x.Name == "KUNDE");
            Assert.True(kunde.MustNotBlank);
            Assert.Equal("Kundennummer", kunde.Description);
            Assert.Equal("4711", kunde.DefaultValue);
            Assert.Equal("FK04", kunde.Elements[0].Name);
            // Only the low 24 bits are compared because ToArgb also carries the alpha byte.
            Assert.Equal(0xFFFFE0, screen.Elements.FindScreenField(x => x.Name == "NAME").ColorField.Value.ToArgb() & 0xFFFFFF);
            ScreenFunctionExternalApp app = screen.Elements.OfType<ScreenFunctionExternalApp>().Single();
            Assert.Equal("F5", app.Shortcut);
            Assert.True(app.Shift);
            // %mnemonic=S-F5% becomes Shortcut F5 with Shift and, like %top%, is cut from the
            // command line, leaving a trailing space.
            Assert.Equal("show %fldKUNDE% ", app.CommandLine);
            Assert.Equal("UMS010-010", screen.Elements.OfType<ScreenAufgabengruppenItem>().Single().Befehl.Trim());
        }

        [Fact]
        public void ServerCommandRunsWithItsVariablesReplaced()
        {
            File.WriteAllText(Path.Combine(this.Dir, "a.txt"), "x");
            Environment.SetEnvironmentVariable("ELVAZO_TEST", "umgebung");
            // %lib%, %usr% and %ELVAZO_TEST% become the library, the user and the environment
            // variable, giving ELVAZO-MUELLER-umgebung.txt.
            this.Run("LOGON\nCOMMAND|cp " + Path.Combine(this.Dir, "a.txt") + " " + Path.Combine(this.Dir, "%lib%-%usr%-%ELVAZO_TEST%.txt") + "\nEND|X\n", "", Login("MUELLER"));

            string target = Path.Combine(this.Dir, "ELVAZO-MUELLER-umgebung.txt");
            // The command may finish after Run returns, so the test waits up to 50 × 100 ms, five
            // seconds, for the file.
            for (int i = 0; i < 50 && !File.Exists(target); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(File.Exists(target));
        }

        [Fact]
        public void FileCopyFollowsTheCopyMode()
        {
            File.WriteAllText(Path.Combine(this.Dir, "neu.txt"), "neu");
            foreach (string name in new[] { "a.txt", "b.txt", "c.txt" })
            {
                File.WriteAllText(Path.Combine(this.Dir, name), "alt");
            }

            string copy = "COPY|neu.txt|" + this.Dir + "/{0}|{1}\n";
            // Overwrite replaces a.txt, NoOverwrite leaves b.txt alone, and MakeAlternateFileName
            // writes c_1.txt instead and reports that path on the console.
            this.Run("LOGON\n" + string.Format(copy, "a.txt", "Overwrite") + string.Format(copy, "b.txt", "NoOverwrite") + string.Format(copy, "c.txt", "MakeAlternateFileName") + "END|X\n", "", Login());

            Assert.Equal("neu", File.ReadAllText(Path.Combine(this.Dir, "a.txt")));
            Assert.Equal("alt", File.ReadAllText(Path.Combine(this.Dir, "b.txt")));
            Assert.Equal("alt", File.ReadAllText(Path.Combine(this.Dir, "c.txt")));
            Assert.Equal("neu", File.ReadAllText(Path.Combine(this.Dir, "c_1.txt")));
            Assert.Contains("COPY " + Path.Combine(this.Dir, "c_1.txt"), this.Output.ToString());
        }

        [Fact]
        public void DelayedDownloadIsSavedWhereTheDialogSays()
        {
            File.WriteAllText(Path.Combine(this.Dir, "ifs", "rechnung.txt"), "Rechnung");
            string target = Path.Combine(this.Dir, "gespeichert.txt");
            // The server path /rechnung.txt is read from the ifs folder; the answers cover logon,
            // the mask, the save dialog and a last Enter.
            this.Run("LOGON\nMASK|KUN001|M1\nSHOW\nDELAYED|/rechnung.txt|Prompt\nEND|X\n", "", Login(), Enter(), Save(target, 1), Enter());

            Assert.Equal("Rechnung", File.ReadAllText(target));
            Assert.Equal("rechnung.txt", this.View.Dialogs.Single().Filename);
        }

        [Fact]
        public void PlainStartDeletesOldCachedFiles()
        {
            string cache = Path.Combine(this.Dir, "temp", "ELVAZO", "localhost_ELVAZO");
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, "alt.ico"), "a");
            // Only the file dated four months back must go; the exact age limit is not asserted.
            File.SetLastWriteTime(Path.Combine(cache, "alt.ico"), DateTime.Now.AddMonths(-4));
            File.WriteAllText(Path.Combine(cache, "neu.ico"), "n");
            this.Run("END|X\n");

            Assert.False(File.Exists(Path.Combine(cache, "alt.ico")));
            Assert.True(File.Exists(Path.Combine(cache, "neu.ico")));
        }
    }
}
