/*
 * Event data for replacing variables: a source string and a settable target string. The current
 * screen and record give context, and the session data comes along.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class ReplaceVarsEventArgs : NetworkClientEventArgs
    {
        public ReplaceVarsEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public string SourceString { get; set; }

        public string TargetString { get; set; }

        public ScreenStructure CurrentScreen { get; set; }

        public ScreenRecord CurrentRecord { get; set; }
    }
}
