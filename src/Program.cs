/*
 * Either hands an update address to the shell and stops, or builds the controller with its view
 * and adapter and starts the program named on the command line.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Adapter;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.View;

namespace ELVAZO.NetworkClient
{
    public static class Program
    {
        /// <summary>
        /// Starts a session with the command line; with /update VERSION it starts the update that the setting UpdateUrl names.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Only exactly two arguments whose first is '/update', in any case, take this path.
            // args[1] fills {0} of the UpdateUrl setting, and the shell opens the result without
            // starting the UI.
            if (args.Length == 2 && args[0].ToLowerInvariant() == "/update")
            {
                string update = string.Format(ConfigurationManager.AppSettings["UpdateUrl"], args[1]);
                Console.WriteLine("Update: {0}", update);
                Process.Start(new ProcessStartInfo(update) { UseShellExecute = true });
                return;
            }

            Application.EnableVisualStyles();

            NetworkClientController controller = new NetworkClientController();
            controller.View = new NetworkClientView();
            controller.Adapter = new NetworkClientAdapter();

            // StartProgram receives the arguments joined with single blanks, so quotes around an
            // argument are not passed on; its result is written to the console.
            Console.WriteLine(controller.StartProgram(string.Join(" ", args)));
        }
    }
}
