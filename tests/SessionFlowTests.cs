/*
 * Follows whole sessions through the controller: a program start with parameters, the built-in
 * demo, refused and cancelled logons, a version check and a remote error. The tests check what
 * StartProgram returns, the order of controller events and the calls and messages the view
 * received.
 */
using System.IO;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model.Enums;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    public class SessionFlowTests : SessionTest
    {
        [Fact]
        public void ProgramStartRunsTheSessionToItsUbidx()
        {
            File.WriteAllText(Path.Combine(this.Dir, "session.txt"), "LOGON\nEXTINDEX\nMASK|KUN001|M1\nFIELD|KUNDE|4711\nSHOW\nEND|UB0815\n");
            // StartProgramParm cannot go through Run, so the controller, the answers and the
            // console capture are set up by hand.
            this.NewController();
            this.View.Answers.Enqueue(Login());
            this.View.Answers.Enqueue(Enter());

            var console = System.Console.Out;
            var output = new StringWriter();
            System.Console.SetOut(output);
            string ubidx = this.Controller.StartProgramParm("KUN001", ProgramStartType.List, 1, "FIX4711");
            System.Console.SetOut(console);

            Assert.Equal("UB0815", ubidx);
            Assert.Equal(new[] { "LoggedOn", "BeforePaintingScreen", "BeforeSendingFields", "Closing" }, this.Events);
            // The start parameter is sent padded to 28 characters after XIX, and the script's
            // field value goes out as FIELD KUNDE=4711.
            Assert.Contains("XIX " + "FIX4711".PadRight(28), output.ToString());
            Assert.Contains("FIELD KUNDE=4711", output.ToString());
        }

        [Fact]
        public void DemoSessionRunsToItsEnd()
        {
            this.NewController();
            ((Adapter.NetworkClientAdapter)this.Controller.Adapter).ScriptFile = null;
            // With ScriptFile cleared the adapter plays its demo session, which takes these seven
            // answers in order, writes both files and returns DEMO000001.
            foreach (var answer in new[] { Login(), Enter(), Enter(), Save(Path.Combine(this.Dir, "liste.csv"), 1), Answer(MessageAnswer.No), Save(Path.Combine(this.Dir, "rechnung.txt"), 1), Enter() })
            {
                this.View.Answers.Enqueue(answer);
            }

            Assert.Equal("DEMO000001", this.Controller.StartProgram(""));
            Assert.True(File.Exists(Path.Combine(this.Dir, "liste.csv")));
            Assert.True(File.Exists(Path.Combine(this.Dir, "rechnung.txt")));
        }

        [Fact]
        public void RefusedLogonShowsTheErrorAndAsksAgain()
        {
            // Only one logon answer is queued, so the second Login after the refusal finds none
            // and the login is cancelled.
            this.Run("REFUSE|Kennwort ungültig\n", "", Login());

            Assert.Equal(new[] { "Kennwort ungültig" }, this.View.Errors);
            Assert.Equal(2, this.View.Calls.FindAll(x => x == "Login").Count);
            Assert.Contains("LoginCanceled", this.Events);
        }

        [Fact]
        public void CancelledLoginEndsTheSession()
        {
            // With no login answer the session cancels, StartProgram returns null and Uninit is
            // the view's last call.
            Assert.Null(this.Run("LOGON\nEND|X\n"));
            Assert.Equal(new[] { "LoginCanceled" }, this.Events);
            Assert.Equal("Uninit", this.View.Calls[this.View.Calls.Count - 1]);
        }

        [Fact]
        public void TooOldClientGetsTheUpdateQuestion()
        {
            this.Run("VERSION|V9R1|99.0.0.0\nLOGON\n", "", Login(), Answer(MessageAnswer.No));

            Assert.Contains("99.0.0.0", this.View.Messages[0].HeadingLine);
            Assert.Equal(MessageButtons.Question, this.View.Messages[0].Buttons);
            Assert.DoesNotContain("Closing", this.Events);
        }

        [Fact]
        public void RemoteErrorIsShownAndRethrown()
        {
            // The error reaches the view and Uninit runs before the exception leaves StartProgram.
            Assert.Throws<RemoteProcessException>(() => this.Run("LOGON\nREMOTEERROR|CPF9801 Objekt nicht gefunden\n", "", Login()));
            Assert.Equal(new[] { "CPF9801 Objekt nicht gefunden" }, this.View.Errors);
            Assert.Contains("Uninit", this.View.Calls);
        }
    }
}
