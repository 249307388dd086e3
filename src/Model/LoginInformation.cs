/*
 * Holds the known configurations and the last used one. Both lists start empty rather than null,
 * and ActiveSessions is left out of XML serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ELVAZO.NetworkClient.Model
{
    public class LoginInformation
    {
        public LoginInformation()
        {
            this.Configurations = new List<ConfigClient>();
            this.ActiveSessions = new List<SessionInfo>();
        }

        public List<ConfigClient> Configurations { get; set; }

        public ConfigClient LastUsedConfiguration { get; set; }

        [XmlIgnore]
        public List<SessionInfo> ActiveSessions { get; set; }
    }
}
