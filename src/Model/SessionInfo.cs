/*
 * The part of a session that ResourceProvider.RegisterInstance writes per process and
 * AssembleLoginInformation reads back for other running clients.
 */
using System.Collections.Generic;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class SessionInfo
    {
        public ConfigClient ConfigClient { get; set; }

        public string LoginUserId { get; set; }

        public string LoginPassword { get; set; }

        public string SessionToken { get; set; }

        public bool LoginSingleSignOn { get; set; }

        public List<ServerFeature> ServerFeatures { get; set; }
    }
}
