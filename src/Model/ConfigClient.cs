/*
 * Settings of one client configuration: server address and port, library, last user and date,
 * autodiscover state and authentication service URL. The presentation settings are marked
 * XmlIgnore, so XML serialization leaves them out.
 */
using System;
using System.Xml.Serialization;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class ConfigClient
    {
        public string Name { get; set; }

        public string ServerAddress { get; set; }

        public int Port { get; set; }

        public string Library { get; set; }

        public string LastUserId { get; set; }

        public DateTime LastUsedDate { get; set; }

        public AutodiscoverMode Autodiscover { get; set; }

        public string AuthenticationServiceUrl { get; set; }

        [XmlIgnore]
        public ConfigPresentation PresentationConfig { get; set; }
    }
}
