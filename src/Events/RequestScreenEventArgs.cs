/*
 * Event data for a screen request: an ActionBase and a flag saying whether more data can be
 * retrieved, along with the session data.
 */
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class RequestScreenEventArgs : NetworkClientEventArgs
    {
        public RequestScreenEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public bool CanRetrieveAdditionalData { get; set; }

        public ActionBase Action { get; set; }
    }
}
