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

            Assert.True(view.BuildScreenAndCalcContainerSize(sessionData) > 0);
            view.Uninit();
        }

        [Fact]
        public void EnterKeepsTheMaskWhileARequiredFieldIsEmpty()
        {
            ScreenField field = new ScreenField() { Name = "KUNDE", Data = " ", MustNotBlank = true };
            SessionData sessionData = Mask(field);
            NetworkClientView view = new NetworkClientView();
            view.Init(sessionData);
            view.BuildScreenAndCalcContainerSize(sessionData);

            Assert.False(view.Submit(null, null, null));
            field.MustNotBlank = false;
            Assert.True(view.Submit(null, null, null));
            view.Uninit();
        }
    }
}
