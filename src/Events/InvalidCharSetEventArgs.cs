/*
 * Event data holding a bool[] mask of invalid characters, the same type that ConfigPresentation
 * stores, next to the session data.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class InvalidCharSetEventArgs : NetworkClientEventArgs
    {
        public InvalidCharSetEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public bool[] InvalidCharMask { get; set; }
    }
}
