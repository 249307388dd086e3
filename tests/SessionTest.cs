/*
 * Gives each test a controller that reads its script from a fresh folder, plus a view fed from a
 * queue of answers and a list of raised controller events. Run writes the script, builds a new
 * controller, queues the answers and returns StartProgram's result while console output goes to
 * Output. Login, Enter, Answer and Save build answers as functions of the session data. The folder
 * is set through process-wide environment variables, which is why test parallelization is off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ELVAZO.NetworkClient.Adapter;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELVAZO.NetworkClient.Tests
{
    /// <summary>
    /// Runs sessions through the controller with the stand-in adapter, a script of the test's own and the test view,
    /// with the temp path and the application data in a folder of the test's own.
    /// </summary>
    public abstract class SessionTest : IDisposable
    {
        /// <summary>
        /// The GUID keeps each instance's files apart, and xUnit builds a new instance for every
        /// test.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "elvazo-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// View and Events live for the whole test, so a second Run sees the calls, messages and
        /// events of the first.
        /// </summary>
        protected readonly TestView View = new TestView();
        protected readonly List<string> Events = new List<string>();
        protected NetworkClientController Controller;
        protected StringWriter Output;
        protected SessionData LoggedOnSession;
        /// <summary>
        /// Called with the current adapter once logon is done, so a test can attach to adapter
        /// events.
        /// </summary>
        protected Action<NetworkClientAdapter> NewControllerHook;

        /// <summary>
        /// The tests host the controller as the program does: the test assembly becomes the entry assembly.
        /// The web server stand-in starts once when nothing answers on its port, and stops when the run ends.
        /// </summary>
        static SessionTest()
        {
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(SessionTest).Assembly.Location);
            }

            if (!WebServerAnswers())
            {
                // The script path is relative to the working directory; the process is killed on
                // domain unload, and startup waits up to 100 × 100 ms, ten seconds, for the port.
                Process server = Process.Start(new ProcessStartInfo("python3", Path.Combine("..", "..", "..", "..", "stubs", "webserver", "server.py") + " 127.0.0.1 8310") { UseShellExecute = false });
                AppDomain.CurrentDomain.DomainUnload += (s, e) => server.Kill();

                for (int i = 0; i < 100 && !WebServerAnswers(); i++)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static bool WebServerAnswers()
        {
            try
            {
                // Only a SocketException counts as no answer; other exceptions propagate.
                new TcpClient("127.0.0.1", 8310).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Empty entry point that ExecuteAssembly needs to run the test assembly.
        /// </summary>
        public static void Main()
        {
        }

        protected SessionTest()
        {
            Directory.CreateDirectory(Path.Combine(this.Dir, "ifs"));
            // Creating ifs also creates Dir; the two variables move temp and configuration files
            // under Dir.
            Environment.SetEnvironmentVariable("temp", Path.Combine(this.Dir, "temp"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(this.Dir, "config"));
        }

        protected string Run(string script, string commandLine = "", params Func<SessionData, ActionBase>[] answers)
        {
            File.WriteAllText(Path.Combine(this.Dir, "session.txt"), script);
            this.NewController();

            foreach (var answer in answers)
            {
                this.View.Answers.Enqueue(answer);
            }

            TextWriter console = Console.Out;
            this.Output = new StringWriter();
            Console.SetOut(this.Output);

            try
            {
                return this.Controller.StartProgram(commandLine);
            }
            finally
            {
                // Restored in finally, so a session that throws does not leave the console
                // redirected.
                Console.SetOut(console);
            }
        }

        protected void NewController()
        {
            this.Controller = new NetworkClientController()
            {
                View = this.View,
                Adapter = new NetworkClientAdapter() { ScriptFile = Path.Combine(this.Dir, "session.txt") }
            };

            NetworkClientAdapter adapter = (NetworkClientAdapter)this.Controller.Adapter;
            this.Controller.LoggedOn += (s, e) =>
            {
                this.Events.Add("LoggedOn");
                this.LoggedOnSession = e.SessionData;
                this.NewControllerHook?.Invoke(adapter);
            };
            this.Controller.LoginCanceled += (s, e) => this.Events.Add("LoginCanceled");
            this.Controller.BeforePaintingScreen += (s, e) => this.Events.Add("BeforePaintingScreen");
            this.Controller.BeforeSendingFields += (s, e) => this.Events.Add("BeforeSendingFields");
            this.Controller.Closing += (s, e) => this.Events.Add("Closing");
        }

        protected static Func<SessionData, ActionBase> Login(string user = "MUELLER", string password = "geheim", string server = "localhost", string library = "ELVAZO")
        {
            return s =>
            {
                // With the defaults the configuration is named ELVAZO@localhost on port 310, and
                // an EnterAction is the answer.
                s.ConfigClient = new ConfigClient() { Name = library + "@" + server, ServerAddress = server, Port = 310, Library = library };
                s.LoginUserId = user;
                s.LoginPassword = password;
                return new EnterAction();
            };
        }

        protected static Func<SessionData, ActionBase> Enter(string function = null)
        {
            // A named function is looked up on the last screen and cast to ScreenFunction, which
            // throws InvalidCastException for any other element type.
            return s => new EnterAction() { Function = function == null ? null : (ScreenFunction)s.Screens[s.Screens.Count - 1].Elements.FindScreenElement(x => x.Name == function) };
        }

        protected static Func<SessionData, ActionBase> Answer(MessageAnswer answer)
        {
            return s => new MessageAction() { Answer = answer };
        }

        protected static Func<SessionData, ActionBase> Save(string file, int filterIndex)
        {
            return s => new DialogAction() { File = file, FilterIndex = filterIndex };
        }

        public void Dispose()
        {
            try
            {
                // An IOException is ignored, so a folder still in use does not fail the test.
                Directory.Delete(this.Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
