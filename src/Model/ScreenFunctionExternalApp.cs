/*
 * A function element that also carries a command line, a shortcut with a Shift flag, and a popup
 * flag.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunctionExternalApp : ScreenFunction
    {
        public string CommandLine { get; set; }

        public string Shortcut { get; set; }

        public bool Shift { get; set; }

        public bool IsPopup { get; set; }
    }
}
