/*
 * Runs scripted server sessions through the Run helper of SessionTest and checks what ends up in
 * the test view, the output and the cache. Each script is a newline-separated list of server
 * commands whose fields are split by '|', and the second argument is the command line. The tests
 * cover menu files, logon from the command line, a refused token and the loading of icons and
 * images.
 */
using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Resources;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    /// <summary>
    /// Needs the web server stand-in on port 8310 (the shared setup in SessionTest starts it).
    /// </summary>
    public class WebServerTests : SessionTest
    {
        [Fact]
        public void MenuScreenGetsTheMenuFile()
        {
            this.Run("LOGON\nMENU|MENU|HAUPTMENU\nSHOW\nEND|X\n", "", Login(), Enter());

            // The MENU command must lead to exactly one recorded screen with one menu tree, and
            // the menu file at its path is read back from disk.
            string menufile = this.View.Screens.Single().Elements.OfType<ScreenMenuTree>().Single().Menufile;
            Assert.Contains("command=\"KUN001-000\"", File.ReadAllText(menufile));
        }

        [Fact]
        public void ConfigurationOnTheCommandLineLogsOnWithSingleSignOnToken()
        {
            // Library@server:port on the command line selects the connection without a saved
            // configuration.
            this.Run("LOGON\nEND|X\n", "/config:ELVAZO@localhost:311");

            // No login dialog is requested; the session logs on by single sign-on, and the token
            // it sent must appear in the output.
            Assert.DoesNotContain("Login", this.View.Calls);
            Assert.Equal(311, this.LoggedOnSession.ConfigClient.Port);
            Assert.True(this.LoggedOnSession.LoginSingleSignOn);
            Assert.Contains("TOKEN " + this.LoggedOnSession.SessionToken, this.Output.ToString());
            Assert.Equal(32, this.LoggedOnSession.SessionToken.Length);
        }

        [Fact]
        public void RefusedTokenBringsTheLoginDialog()
        {
            LoginInformation saved = new LoginInformation();
            // Saved under the name PROD so that '/config:PROD' selects it by name; its
            // authentication URL leads to the refusal this test expects.
            saved.Configurations.Add(new ConfigClient() { Name = "PROD", ServerAddress = "localhost", Port = 310, Library = "ELVAZO", Autodiscover = AutodiscoverMode.Success, AuthenticationServiceUrl = "http://localhost:8310/abgelehnt" });
            ResourceProvider.SaveLoginInformation(saved);
            this.Run("LOGON\nEND|X\n", "/config:PROD");

            Assert.Contains("Login", this.View.Calls);
            // After the refusal the login dialog is shown and no LoggedOn event is raised.
            Assert.DoesNotContain("LoggedOn", this.Events);
        }

        [Fact]
        public void MaskResourcesEndInTheCache()
        {
            // Copies logo.png into the ifs folder under the test directory before the session
            // starts.
            File.Copy(Path.Combine("..", "..", "..", "..", "stubs", "session", "ifs", "bilder", "logo.png"), Path.Combine(this.Dir, "ifs", "logo.png"));
            // F3.ico is expected to load while fehlt.ico fails, and the IMAGE line's 135 matches
            // the byte length asserted for the cached file.
            this.Run("LOGON\nMASK|KUN001|M1\nFUNCTION|F3|Ende|F3.ico\nFUNCTION|F4|Fehlt|fehlt.ico\nIMAGE|/logo.png|IFS|135\nSHOW\nEND|X\n", "", Login(), Enter());

            ScreenStructure screen = this.View.Screens.Last();
            ScreenFunction[] functions = screen.Elements.OfType<ScreenFunction>().ToArray();
            Assert.Equal(AsyncResourceStatus.Success, functions[0].Icon.Status);
            Assert.True(File.Exists(functions[0].Icon.FullPath));
            Assert.Equal(AsyncResourceStatus.LoadError, functions[1].Icon.Status);
            Assert.Equal(AsyncResourceStatus.Success, screen.Icon.Status);
            ScreenImage image = screen.Elements.OfType<ScreenImage>().Single();
            Assert.Equal(AsyncResourceStatus.Success, image.Image.Status);
            Assert.Equal(135, new FileInfo(image.Image.FullPath).Length);
        }

        [Fact]
        public void BatchLoadServerGivesIfsImagesThroughTheWebServer()
        {
            // BatchLoad on the LOGON line changes how the server delivers files; the IFS image
            // here has size 0, and only its status and its presence in the cache are checked.
            this.Run("LOGON|BatchLoad\nMASK|KUN001|M1\nIMAGE|/bilder/logo.png|IFS|0\nSHOW\nEND|X\n", "", Login(), Enter());

            ScreenImage image = this.View.Screens.Last().Elements.OfType<ScreenImage>().Single();
            Assert.Equal(AsyncResourceStatus.Success, image.Image.Status);
            Assert.True(File.Exists(image.Image.FullPath));
        }
    }
}
