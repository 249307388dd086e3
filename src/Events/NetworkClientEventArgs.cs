/*
 * Base event data for every client event. The session data is set once at construction, and
 * handlers cannot replace it afterwards.
 */
using System;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class NetworkClientEventArgs : EventArgs
    {
        public NetworkClientEventArgs(SessionData sessionData)
        {
            this.SessionData = sessionData;
        }

        public SessionData SessionData { get; private set; }
    }
}
