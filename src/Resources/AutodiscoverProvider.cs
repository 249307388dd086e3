/*
 * Downloads autodiscover.xml from the internal web server that ResourceProvider.GetWebServerUrl
 * names and stores the authentication service address in the given ConfigClient. Success needs a
 * non-blank AuthenticationServiceUrl element; any other outcome, download and parse errors
 * included, sets Failed and keeps the old address.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Resources
{
    public static class AutodiscoverProvider
    {
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(typeof(AutodiscoverProvider));

        /// <summary>
        /// Reads autodiscover.xml from the host's internal web server and takes the sign-on service's address from it.
        /// </summary>
        public static void LookupConfig(ConfigClient config)
        {
            Uri url = new Uri(new Uri(ResourceProvider.GetWebServerUrl(config)), "autodiscover.xml");

            try
            {
                using (WebClient client = new WebClient())
                {
                    XElement service = XDocument.Parse(client.DownloadString(url)).Descendants("AuthenticationServiceUrl").FirstOrDefault();

                    if (service != null && !string.IsNullOrWhiteSpace(service.Value))
                    {
                        config.AuthenticationServiceUrl = new Uri(url, service.Value.Trim()).ToString();
                        config.Autodiscover = AutodiscoverMode.Success;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.DebugFormatException(ex, "Autodiscovery von {0} fehlgeschlagen.", url);
            }

            config.Autodiscover = AutodiscoverMode.Failed;
        }
    }
}
