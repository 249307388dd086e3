/*
 * Holds the state of one client session: the parsed command line, logon data, server
 * configuration, the screens, the latest message and status, and the features the server supports.
 * ResourceProvider.ParseCommandLine creates it, and ResourceProvider names its cache and settings
 * folders from ConfigClient's server address and library.
 */
using System.Collections.Generic;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class SessionData
    {
        public SessionData()
        {
            this.LoginFirstSignon = true;
            // Screens must hold at least one screen before mask settings are read or written,
            // because MaskConfigFile takes the last one.
            this.Screens = new List<ScreenStructure>();
            this.ServerFeatures = new List<ServerFeature>();
        }

        public string Command { get; set; }

        public ConfigClient ConfigClient { get; set; }

        public string DelayedDownload { get; set; }

        public DelayedDownloadAction DelayedDownloadAction { get; set; }

        public string ExtendedIndex { get; set; }

        public string FileDownloadData { get; set; }

        public bool LoginAlwaysPrompt { get; set; }

        public string LoginConfig { get; set; }

        public bool LoginFirstSignon { get; set; }

        public string LoginLicenseKey { get; set; }

        public bool LoginManual { get; set; }

        public string LoginPassword { get; set; }

        public string LoginProgram { get; set; }

        public bool LoginSingleSignOn { get; set; }

        public string LoginUserId { get; set; }

        public ScreenMessage Message { get; set; }

        public List<string> Policy { get; set; }

        public List<ScreenStructure> Screens { get; set; }

        public List<ServerFeature> ServerFeatures { get; set; }

        public string SessionToken { get; set; }

        public string SessionVersionElvazo { get; set; }

        public ScreenStatus Status { get; set; }

        public string TerminatingUBIDX { get; set; }

        public ProgramStartType StartType { get; set; }

        public byte ListFunction { get; set; }

        public bool IsFeatureSupported(ServerFeature feature)
        {
            // A null feature list counts as no features instead of throwing.
            return this.ServerFeatures != null && this.ServerFeatures.Contains(feature);
        }
    }
}
