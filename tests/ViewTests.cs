/*
 * Drives the real Windows Forms view and login form with hand-built sessions and checks them
 * through the controls they create. Each view test calls Init before building the screen and
 * Uninit at the end. The screen is built through BuildScreenAndCalcContainerSize before it is
 * inspected or submitted.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.View;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    /// <summary>
    /// Runs the Windows Forms view under Xvfb.
    /// </summary>
    public class ViewTests
    {
        /// <summary>
        /// Builds a session whose single screen is program KUN001, mask M1, holding the given
        /// elements in the given order.
        /// </summary>
        private static SessionData Mask(params ScreenElement[] elements)
        {
            SessionData sessionData = new SessionData() { LoginProgram = "KUN001" };
            ScreenStructure screen = new ScreenStructure() { ProgramName = "KUN001", MaskName = "M1" };
            screen.Elements.AddRange(elements);
            sessionData.Screens.Add(screen);
            return sessionData;
        }

        [Fact]
        public void BuiltContainerGivesItsSize()
        {
            ScreenContainer container = new ScreenContainer();
            container.Columns.Add(new ScreenColumn() { Title = "Artikel" });
            container.Records.Add(new ScreenRecord() { Key = "A1" });
            SessionData sessionData = Mask(new ScreenField() { Name = "KUNDE", Data = "4711" }, container);
            NetworkClientView view = new NetworkClientView();
            view.Init(sessionData);

            // A mask with one column and one record must yield a positive size.
            Assert.True(view.BuildScreenAndCalcContainerSize(sessionData) > 0);
            view.Uninit();
        }

        [Fact]
        public void FieldRefusesTheCharactersTheServerCannotTake()
        {
            SessionData sessionData = Mask(new ScreenField() { Name = "KUNDE", Data = "" });
            // The mask has 256 entries and is false only at the index of '§'; the test expects
            // that character to be dropped and 'x' to be kept.
            sessionData.ConfigClient = new ConfigClient() { PresentationConfig = new ConfigPresentation() { InvalidCharMask = Enumerable.Range(0, 256).Select(x => x != '§').ToArray() } };
            NetworkClientView view = new NetworkClientView();
            view.Init(sessionData);
            view.Setup(sessionData);
            view.BuildScreenAndCalcContainerSize(sessionData);
            // Assumes exactly one MainForm is open and that the field's TextBox is the only one
            // inside the first control of its content area.
            TextBox box = Application.OpenForms.OfType<MainForm>().Single().Content.Controls[0].Controls.OfType<TextBox>().Single();

            // Typing: a WM_CHAR message for each character, as the keyboard sends it.
            foreach (char c in "§x")
            {
                // WndProc is protected, so reflection delivers each message straight to the box,
                // through the same path that filters keyboard input.
                typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { Message.Create(box.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
            }

            Assert.Equal("x", box.Text);
            view.Uninit();
        }

        [Fact]
        public void LoginDialogShowsTheLastConfigurationThatIsNotSaved()
        {
            LoginInformation loginInformation = new LoginInformation() { LastUsedConfiguration = new ConfigClient() { ServerAddress = "otherhost", Port = 311, Library = "ELVAZO" } };

            using (LoginForm login = new LoginForm(loginInformation, new SessionData()))
            {
                // The form must show LastUsedConfiguration even though it was never added to the
                // saved configurations.
                Assert.Equal("ELVAZO@otherhost:311", login.Configuration.Library + "@" + login.Configuration.ServerAddress + ":" + login.Configuration.Port);
            }
        }

        [Fact]
        public void EnterKeepsTheMaskWhileARequiredFieldIsEmpty()
        {
            ScreenField field = new ScreenField() { Name = "KUNDE", Data = " ", MustNotBlank = true };
            SessionData sessionData = Mask(field);
            NetworkClientView view = new NetworkClientView();
            view.Init(sessionData);
            view.BuildScreenAndCalcContainerSize(sessionData);

            // Data holding only a space counts as blank here, so submitting is refused. Clearing
            // MustNotBlank on the same field object, which is already on the built screen, then
            // lets the submit pass.
            Assert.False(view.Submit(null, null, null));
            field.MustNotBlank = false;
            Assert.True(view.Submit(null, null, null));
            view.Uninit();
        }
    }
}
