/*
 * Runs one client session from its command line to its end and answers every callback the adapter
 * raises while the session is active. StartProgram parses the command line into a SessionData
 * object and subscribes this controller's private handlers to the adapter's events. It then loops
 * over login attempts, each of which collects credentials and an optional session token, and hands
 * the session to Adapter.RunTerminalServerSession. While the adapter runs, the handlers size and
 * paint screens through View, apply fixed-column policy lines, fetch icons and images, convert
 * downloaded records into files, copy or import local files and persist settings. The SessionData
 * carried by each event is the shared state. The loginInformation and download fields also carry
 * state from one handler to another, so the events that use them must arrive in order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Resources;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.FileMaker;

namespace ELVAZO.NetworkClient.Controller
{
    /// <summary>
    /// Sits between Adapter and View. Both properties must be set before StartProgram is called,
    /// because it subscribes to Adapter and initializes View right away.
    /// </summary>
    public class NetworkClientController : INetworkClientController
    {
        /// <summary>
        /// Filter used only for data-only downloads. That branch also stores its folder in
        /// LastUsedFileMakerPathDat, apart from the folder used for formatted exports.
        /// </summary>
        private const string C_FILTER_ALL = "Alle Dateien (*.*)|*.*";

        /// <summary>
        /// Holds description and pattern pairs, so Split('|') yields 14 entries and a 1-based
        /// dialog filter index n maps to the pattern at entry 2n-1. The first two pairs share the
        /// *.csv pattern. Adapter_FileDownloadCompleted tells the second one apart by filter index
        /// 2 alone and turns it into the type "csvc".
        /// </summary>
        private const string C_FILTER_FORMATS =
            "Comma Separated Values - Semikolon, ANSI (*.csv)|*.csv" + "|" +
            "Comma Separated Values - Komma, ANSI (*.csv)|*.csv" + "|" +
            "Extensible Markup Language ISO-8859-1 (*.xml)|*.xml" + "|" +
            "Textdaten, ANSI mit fixer Länge (*.txt)|*.txt" + "|" +
            "Textdaten, ANSI mit in Spalteneinteilung (*.prn)|*.prn" + "|" +
            "Microsoft Access Database (*.accdb)|*.accdb" + "|" +
            "Microsoft Excel (*.xlsx)|*.xlsx"; // Filterindex 2*5

        /// <summary>
        /// Uses the same pair layout but has no fixed-length .txt entry, so it has 12 entries and
        /// every index after the xml entry is one lower than in C_FILTER_FORMATS (.prn is 4 here
        /// and 5 there). For that reason the same filter string must be used both to compute an
        /// index and to decode it.
        /// </summary>
        private const string C_FILTER_FORMATS_VARIABLE =
            "Comma Separated Values - Semikolon, ANSI (*.csv)|*.csv" + "|" +
            "Comma Separated Values - Komma, ANSI (*.csv)|*.csv" + "|" +
            "Extensible Markup Language ISO-8859-1 (*.xml)|*.xml" + "|" +
            "Textdaten, ANSI mit in Spalteneinteilung (*.prn)|*.prn" + "|" +
            "Microsoft Access Database (*.accdb)|*.accdb" + "|" +
            "Microsoft Excel (*.xlsx)|*.xlsx"; // Filterindex 2*4

        /// <summary>
        /// Shared by all instances. The handlers use it for client and debug traces; failures that
        /// are only logged go nowhere else.
        /// </summary>
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reloaded by CollectLoginData on each login attempt and read again in Adapter_LoggedOn.
        /// On a manual login that handler depends on the LastUsedConfiguration set here.
        /// </summary>
        private LoginInformation loginInformation = null;

        /// <summary>
        /// Path of the temporary file that holds the raw download records.
        /// Adapter_FileDownloadStarted sets it, and Adapter_FileDownloadCompleted passes it to
        /// FileConverter.
        /// </summary>
        private string fileDownloadName = null;
        /// <summary>
        /// Opened in Adapter_FileDownloadStarted, appended to in Adapter_FileDownloadRecordReceived
        /// and closed in Adapter_FileDownloadCompleted. The last two use it without a null check,
        /// so the Started event must come first.
        /// </summary>
        private StreamWriter fileDownloadWriter = null;

        /// <summary>
        /// The event source for the whole session. StartProgram attaches every handler below to it
        /// and then runs the terminal session on it.
        /// </summary>
        public INetworkClientAdapter Adapter { get; set; }

        /// <summary>
        /// Draws the screens, dialogs and messages. Handlers show a message by setting
        /// SessionData.Message, calling RequestScreen and then clearing Message again.
        /// </summary>
        public INetworkClientView View { get; set; }

        #region Events
        /// <summary>
        /// Raised once RunTerminalServerSession returns normally. It is not raised on login cancel,
        /// on an outdated client or on exceptions.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> Closing;
        /// <summary>
        /// Raised from Adapter_LoggedOn after the login view has been hidden and a manual login has
        /// been saved.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> LoggedOn;
        /// <summary>
        /// Raised when CollectLoginData reports failure, for example when the user leaves the login
        /// dialog without an EnterAction.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> LoginCanceled;
        /// <summary>
        /// Raised in Adapter_RequestScreenEvent after the view has returned the user's action, so
        /// subscribers see the field contents the user entered.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> BeforeSendingFields;
        /// <summary>
        /// Raised just before View.RequestScreen, after policy, icons and images have been applied
        /// to the last screen.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> BeforePaintingScreen;
        /// <summary>
        /// Each On* method raises its event only when there is at least one subscriber. Subscribers
        /// run synchronously on the caller's thread, with this controller as sender.
        /// </summary>
        protected virtual void OnClosing(NetworkClientEventArgs e)
        {
            if (this.Closing != null)
            {
                this.Closing(this, e);
            }
        }
        protected virtual void OnLoggedOn(NetworkClientEventArgs e)
        {
            if (this.LoggedOn != null)
            {
                this.LoggedOn(this, e);
            }
        }
        protected virtual void OnLoginCancelled(NetworkClientEventArgs e)
        {
            if (this.LoginCanceled != null)
            {
                this.LoginCanceled(this, e);
            }
        }
        protected virtual void OnBeforeSendingFields(NetworkClientEventArgs e)
        {
            if (this.BeforeSendingFields != null)
            {
                this.BeforeSendingFields(this, e);
            }
        }
        protected virtual void OnBeforePaintingScreen(NetworkClientEventArgs e)
        {
            if (this.BeforePaintingScreen != null)
            {
                this.BeforePaintingScreen(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Returns SessionData.TerminatingUBIDX as the session left it. Exceptions other than the
        /// handled login and version failures propagate to the caller, after the view has been
        /// uninitialized.
        /// </summary>
        public string StartProgram(string commandLine)
        {
            // Temp cleanup runs only for a blank command line. StartProgramParm always passes a
            // non-blank line, so starts made through it skip the cleanup.
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                // The cleanup folder is an ELVAZO subfolder of the directory named by the "temp"
                // environment variable.
                string customTempPath = Path.Combine(Environment.GetEnvironmentVariable("temp"), "ELVAZO");

                logger.ClientFormat("Clean up old temp files older than {1} from '{0}'.", customTempPath, 3);
                // Passes 3 with the month-based helper and true as the third argument. The log
                // line above prints the same 3 into its {1} slot.
                DirectoryHelper.DeleteFilesFromFolderOlderThanXMonth(customTempPath, 3, true);
            }

            logger.ClientFormat("Starte neue Session {0}", commandLine);
            // From here on, every handler works on this SessionData through the event arguments it
            // receives.
            SessionData sessionData = ResourceProvider.ParseCommandLine(commandLine);

            // Register event handlers for the current session instance.
            this.Adapter.InvalidCharSetEvent += new EventHandler<InvalidCharSetEventArgs>(Adapter_InvalidCharSetEvent);
            // Every handler is attached before View.Init and before the first login attempt, so
            // the adapter can raise any event as soon as it starts.
            this.Adapter.ContainerSizeRequestedEvent += new EventHandler<ContainerSizeRequestedEventArgs>(Adapter_CTSRequestedEvent);
            this.Adapter.ExtendedIndexRequestedEvent += new EventHandler<ExtendedIndexRequestedEventArgs>(Adapter_XIXRequestedEvent);
            this.Adapter.RequestScreenEvent += new EventHandler<RequestScreenEventArgs>(Adapter_RequestScreenEvent);
            this.Adapter.ShowStatusEvent += new EventHandler<NetworkClientEventArgs>(Adapter_ShowStatusEvent);
            this.Adapter.LoggedOn += new EventHandler<NetworkClientEventArgs>(Adapter_LoggedOn);
            this.Adapter.ExecuteCommand += new EventHandler<NetworkClientEventArgs>(Adapter_ExecuteCommand);
            this.Adapter.ClearRememberedLogin += new EventHandler<NetworkClientEventArgs>(Adapter_ClearRememberedLogin);
            this.Adapter.PolicyReceived += new EventHandler<NetworkClientEventArgs>(Adapter_PolicyReceived);
            this.Adapter.ReplaceVars += new EventHandler<ReplaceVarsEventArgs>(Adapter_ReplaceVars);
            this.Adapter.FileDownloadStarted += new EventHandler<NetworkClientEventArgs>(Adapter_FileDownloadStarted);
            this.Adapter.FileDownloadRecordReceived += new EventHandler<NetworkClientEventArgs>(Adapter_FileDownloadRecordReceived);
            this.Adapter.FileDownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs>(Adapter_FileDownloadCompleted);
            this.Adapter.CreateShellLink += new EventHandler<CreateShellLinkEventArgs>(Adapter_CreateShellLink);
            this.Adapter.BinaryFileLoaded += new EventHandler<BinaryFileLoadedEventArgs>(Adapter_BinaryFileLoaded);
            this.Adapter.BinaryFileRequested += new EventHandler<BinaryFileRequestedEventArgs>(Adapter_BinaryFileRequested);
            this.Adapter.FileCopyRequestedEvent += new EventHandler<FileCopyRequestedEventArgs>(Adapter_FileCopyRequestedEvent);
            this.Adapter.SaveConfig += new EventHandler<NetworkClientEventArgs>(Adapter_SaveConfig);
            this.Adapter.ArchiveRequest += new EventHandler<ArchiveRequestEventArgs>(Adapter_ArchiveRequest);
            this.Adapter.ClearFolder += new EventHandler<ClearFolderEventArgs>(Adapter_ClearFolder);

            // Paired with View.Uninit in the finally block below, which runs on every exit path,
            // including exceptions.
            this.View.Init(sessionData);
            logger.Client("Die Anzeige wurde erfolgreich initialisiert.");

            logger.Debug("Der Lizenzkey wird generiert...");

            // The license key is set once, before the loop, so every login attempt carries the
            // same key.
            sessionData.LoginLicenseKey = ResourceProvider.GetLicenseKey();

            try
            {
                // Each pass is one login attempt. The loop ends with break after a normal session,
                // a cancel, an outdated-client notice or a failed automatic login. It also ends
                // through a rethrown exception, and continues only through the explicit continue
                // and the manual-login retry.
                while (true)
                {
                    // A false result means the user cancelled or no configuration could be chosen,
                    // which takes the cancel branch at the bottom.
                    if (this.CollectLoginData(sessionData) == true)
                    {
                        try
                        {
                            // connect to the signon server if we can't login with an existing token  
                            if (string.IsNullOrEmpty(sessionData.SessionToken))
                            {
                                try
                                {
                                    logger.Debug("Session Token anfordern...");
                                    // GetSessionToken returns null when no token service succeeded
                                    // and the login is not single sign-on. The token then stays
                                    // empty and the terminal session is started anyway.
                                    sessionData.SessionToken = this.GetSessionToken(sessionData);
                                }
                                catch (LoginFailedException)
                                {
                                    // If the use has logged on using saved login information,
                                    // we need to check with the user if he wants to login manually.
                                    if (!string.IsNullOrEmpty(sessionData.LoginConfig) && string.IsNullOrEmpty(sessionData.SessionToken))
                                    {
                                        // A saved fast config that fails to log in falls back to a
                                        // manual login. Clearing LoginConfig stops the next
                                        // CollectLoginData pass from picking the fast config
                                        // again. The empty password then makes it show the login
                                        // dialog, prefilled with the config's last user id.
                                        sessionData.LoginConfig = "";
                                        sessionData.LoginUserId = sessionData.ConfigClient.LastUserId;
                                        sessionData.LoginPassword = "";
                                        sessionData.LoginSingleSignOn = false;
                                        continue;
                                    }

                                    // Any other token failure is rethrown here and caught by the
                                    // LoginFailedException handler below, because it belongs to
                                    // the same try block.
                                    throw;
                                }
                            }

                            logger.Debug("Starte Terminalserver Session...");
                            // The handlers below run from inside this call. Control returns here
                            // only when the adapter's session is over.
                            this.Adapter.RunTerminalServerSession(sessionData);
                            logger.Debug("Die Terminalserver Session wurde freigegeben...");

                            // Closing is raised only on this normal path. The break then leaves
                            // the login loop.
                            this.OnClosing(new NetworkClientEventArgs(sessionData));
                            break;
                        }
                        catch (ClientTooOldException ex)
                        {
                            logger.DebugException(ex, "Die Client Version ist zu alt. Benötigte Version: " + ex.MinimumVersion);

                            // Show a dialog message to give the users the possibility to update to a newer version of the client. If the users hasn't administrative rights upgrading, then only message should be shown.
                            string clientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                            string message = string.Format("Um mit der auf dem Server installierten ELVAZO Version {0} zu arbeiten, benötigen Sie mindestens Version {1} des Clients. Die aktuelle Programmversion ist jedoch auf Stufe {2}. Die Verarbeitung kann nicht fortgesetzt werden." + Environment.NewLine + Environment.NewLine, sessionData.SessionVersionElvazo, ex.MinimumVersion, clientVersion);

                            // Only users who can obtain admin rights are offered the update. All
                            // other users get a plain error and no question.
                            if (Resources.Elevation.WindowsAdmin.CheckIfUserCanBeAdmin() == true)
                            {
                                // A fresh ConfigPresentation is put in place before the message is
                                // shown, and the session ends right after it either way.
                                sessionData.ConfigClient.PresentationConfig = new ConfigPresentation();

                                sessionData.Message = new ScreenMessage();
                                sessionData.Message.Text = message + "Möchten Sie diese Version jetzt installieren?";
                                sessionData.Message.MessageType = MessageType.Error;
                                sessionData.Message.Link = "<a href=\"http://www.vendor.example/clientnews.html\">Liste der Änderungen</a>";
                                sessionData.Message.Buttons = MessageButtons.Question;
                                sessionData.Message.HeadingLine = string.Format("Installierte Version des Clients zu alt. Benötigte Mindestversion: {0}", ex.MinimumVersion);

                                // The message is shown as a Question screen, and the view's answer
                                // is expected to come back as a MessageAction.
                                var messageAction = this.View.RequestScreen(sessionData) as MessageAction;

                                if (messageAction.Answer == MessageAnswer.Yes)
                                {
                                    // Run the updater.
                                    ProcessStartInfo info = new ProcessStartInfo();
                                    // Starts the entry assembly again from its CodeBase with
                                    // "/update" and the minimum version as arguments. This process
                                    // does not wait for it and goes on to leave the loop.
                                    info.FileName = Assembly.GetEntryAssembly().CodeBase;                                    
                                    info.Arguments = "/update " +  ex.MinimumVersion.ToString();
                                    Process.Start(info);
                                }

                                // Message is cleared so that later screens of this SessionData do
                                // not show it again.
                                sessionData.Message = null;
                            }
                            else
                            {
                                View.DisplayError(sessionData, message + "Bitte kontaktieren Sie Ihren Administrator.");
                            }

                            // An outdated client always ends the session without another login
                            // attempt.
                            break;
                        }
                        catch (LoginFailedException lex)
                        {
                            logger.DebugException(lex, "Login fehlgeschlagen");
                            // The password is cleared so that the next dialog does not submit the
                            // rejected one again.
                            sessionData.LoginPassword = "";
                            View.DisplayError(sessionData, lex.Message);

                            // Only a manual login is retried, which means going back through
                            // CollectLoginData and its dialog. Automatic logins (fast config or
                            // reused session) end the session here.
                            if (sessionData.LoginManual == false)
                            {
                                break;
                            }
                        }
                        catch (RemoteProcessException rpex)
                        {
                            // The error is shown first and then rethrown. The finally block still
                            // uninitializes the view.
                            this.View.DisplayError(sessionData, rpex.Message);
                            throw;
                        }
                    }
                    else
                    {
                        logger.Client("Der Benutzer hat sich entschlossen, die Anmeldung abzubrechen, die Session wird hiermit beendet.");
                        this.OnLoginCancelled(new NetworkClientEventArgs(sessionData));
                        break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on every path out of the try, after the login loop or an exception.
                this.View.Uninit();
            }

            logger.Client("Die Session wurde beendet.");
            // Whatever the session stored in TerminatingUBIDX is handed back to the caller,
            // including to StartProgramParm.
            return sessionData.TerminatingUBIDX;
        }

        /// <summary>
        /// Used to start a new (separate) Process of ELVAZO.IS for System i.
        /// </summary>
        /// <param name="pgmName">ELVAZO Program name.</param>
        /// <param name="startType">Program type used to start ELVAZO Program.</param>
        /// <param name="lstFkt">List functions to be retrieved.</param>
        /// <returns>Returns additional parameters set by ELVAZO programs (optional).</returns>
        public string StartProgramParm(string pgmName, ProgramStartType startType, byte lstFkt)
        {
            // Passing null for fixIndex means the command line gets no fix-index tail.
            return this.StartProgramParm(pgmName, startType, lstFkt, null);
        }

        /// <summary>
        /// Used to start a new (separate) Process of ELVAZO.IS for System i.
        /// </summary>
        /// <param name="pgmName">ELVAZO Program name.</param>
        /// <param name="startType">Program type used to start ELVAZO Program.</param>
        /// <param name="lstFkt">List functions to be retrieved.</param>
        /// <param name="fixIndex">Initial value for fix index used to start new mask.</param>
        /// <returns>Returns additional parameters set by ELVAZO programs (optional).</returns>
        public string StartProgramParm(string pgmName, ProgramStartType startType, byte lstFkt, string fixIndex)
        {
            // Builds the name, a dash, the numeric start type, lstFkt and a literal 0. For
            // example, pgmName "ABC" with a start type whose short value is 1 and lstFkt 2 gives
            // "ABC-120".
            string commandLine = pgmName + "-" + ((short)startType) + lstFkt + "0";

            if (!string.IsNullOrEmpty(fixIndex))
            {
                // The fix index is appended through PadExactRight(28), directly after the trailing
                // "0".
                commandLine += fixIndex.PadExactRight(28);
            }

            // The line is never blank here, so the temp cleanup in StartProgram is skipped.
            return this.StartProgram(commandLine);
        }

        /// <summary>
        /// Fills SessionData with a configuration and credentials and returns true when a login can
        /// be tried. It tries, in this order, the LoginConfig argument, one reusable active
        /// session, and the login dialog. A manual entry is saved back to the stored login
        /// information.
        /// </summary>
        private bool CollectLoginData(SessionData sessionData)
        {
            bool success = false;

            logger.Debug("Die Logindaten wurden angefordert");
            // Reloaded on every call, so a retry after a failed login sees configurations saved in
            // the meantime.
            this.loginInformation = ResourceProvider.AssembleLoginInformation();

            // Process the config parameter if present in command string.
            if (!string.IsNullOrEmpty(sessionData.LoginConfig))
            {
                // First tries a configuration whose Name matches LoginConfig exactly, with
                // case-sensitive comparison.
                var fastConfig = loginInformation.Configurations.FirstOrDefault(x => x.Name == sessionData.LoginConfig);

                if (fastConfig == null)
                {
                    // Otherwise LoginConfig is read as library@server with an optional :port. A
                    // value without '@' that matches no name leaves fastConfig null.
                    int atIndex = sessionData.LoginConfig.IndexOf("@");

                    if (atIndex > -1)
                    {
                        string library = sessionData.LoginConfig.Substring(0, atIndex);
                        string server = sessionData.LoginConfig.Substring(atIndex + 1);
                        // The port defaults to 310 when no colon is present.
                        int port = 310;

                        // The colon is searched from the start of the whole string. For
                        // "LIB@host:8471" this gives library "LIB", server "host" and port 8471.
                        int colonIndex = sessionData.LoginConfig.IndexOf(":");

                        if (colonIndex > -1)
                        {
                            server = sessionData.LoginConfig.Substring(atIndex + 1, colonIndex - atIndex - 1);
                            port = Convert.ToInt32(sessionData.LoginConfig.Substring(colonIndex + 1));
                        }

                        // The server address is compared case-insensitively, while library and
                        // port must match exactly.
                        fastConfig = loginInformation.Configurations.FirstOrDefault(x =>
                            x.ServerAddress.ToLowerInvariant() == server.ToLowerInvariant() && 
                            x.Library == library && x.Port == port);

                        if (fastConfig == null)
                        {
                            // A combination that is not stored becomes a new, unnamed
                            // ConfigClient. It is not added to Configurations here; only a manual
                            // login saves it later.
                            fastConfig = new ConfigClient();
                            fastConfig.ServerAddress = server;
                            fastConfig.Port = port;
                            fastConfig.Library = library;
                        }
                    }
                }

                if (fastConfig != null)
                {
                    loginInformation.LastUsedConfiguration = fastConfig;
                    sessionData.ConfigClient = fastConfig;

                    // Unless prompting is forced, a fast config signs in as the current Windows
                    // user with a fixed password literal and the single sign-on flag. The
                    // non-empty credentials then let the check below skip the dialog.
                    if (sessionData.LoginAlwaysPrompt == false)
                    {
                        sessionData.LoginUserId = Environment.UserName;
                        sessionData.LoginPassword = "*TOKEN    ";
                        sessionData.LoginSingleSignOn = true;
                    }
                }
            }

            // Check for single signon.
            if (sessionData.LoginAlwaysPrompt == false && sessionData.LoginFirstSignon == true)
            {
                // An active session is reused only when there is exactly one. With zero or
                // several, nothing is reused, and the message at 369 is logged in both cases.
                if (this.loginInformation.ActiveSessions.Count == 1)
                {
                    var sessionInfo = this.loginInformation.ActiveSessions[0];

                    // Reuse is allowed only if no configuration was chosen yet or the chosen one
                    // has the same Name.
                    if (sessionData.ConfigClient == null || sessionData.ConfigClient.Name == sessionInfo.ConfigClient.Name)
                    {
                        sessionData.ConfigClient = sessionInfo.ConfigClient;
                        sessionData.LoginUserId = sessionInfo.LoginUserId;
                        sessionData.LoginPassword = sessionInfo.LoginPassword;
                        sessionData.SessionToken = sessionInfo.SessionToken;
                        sessionData.LoginSingleSignOn = sessionInfo.LoginSingleSignOn;
                        sessionData.ServerFeatures = sessionInfo.ServerFeatures;
                        // Clearing LoginFirstSignon stops a later pass of the login loop from
                        // reusing the same session again.
                        sessionData.LoginFirstSignon = false;

                        logger.Client("Es wurden 1 aktive Session gefunden, der Anmeldebildschirm wird übersprungen.");
                        success = true;
                    }
                }
                else
                {
                    logger.Client("Es wurden keine aktive Session gefunden.");
                }
            }
            else
            {
                logger.Client("Manuelles Login erwünscht.");
            }

            // The dialog is needed when prompting is forced or when the steps above left the user
            // id or the password empty.
            if (sessionData.LoginAlwaysPrompt == true || string.IsNullOrEmpty(sessionData.LoginUserId) || string.IsNullOrEmpty(sessionData.LoginPassword))
            {
                // Token, fast config and single sign-on are cleared so that a manual entry never
                // mixes with leftovers from an automatic attempt.
                sessionData.LoginPassword = "";
                sessionData.LoginConfig = "";
                sessionData.SessionToken = "";
                sessionData.LoginSingleSignOn = false;

                // Only an EnterAction counts as a login. Any other action returned by the dialog
                // leaves success as it was.
                if (this.View.RequestLoginData(this.loginInformation, sessionData) is EnterAction)
                {
                    // Login manuell.
                    sessionData.LoginManual = true;
                    success = true;
                }
            }
            else
            {
                success = true;
            }

            // Success also requires a ConfigClient. Without one the method returns false, and
            // StartProgram treats that as a cancel.
            if (success == true && sessionData.ConfigClient != null)
            {
                // Save new configuration only on manual login.
                if (sessionData.LoginManual == true)
                {
                    // Only manual logins are saved, together with the user id typed in, so the
                    // next dialog can prefill it.
                    this.loginInformation.LastUsedConfiguration = sessionData.ConfigClient;
                    this.loginInformation.LastUsedConfiguration.LastUserId = sessionData.LoginUserId;

                    ResourceProvider.SaveLoginInformation(this.loginInformation);
                }
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Looks up the configuration through autodiscovery when its mode is still None, then asks
        /// the security token service for a token. It returns the token on success and null on
        /// failure for a password login, and throws on failure for a single sign-on login.
        /// </summary>
        private string GetSessionToken(SessionData sessionData)
        {
            if (sessionData.ConfigClient.Autodiscover == AutodiscoverMode.None)
            {
                logger.Debug("Autodiscovery nicht verfügbar, wird abgefragt...");
                // The Autodiscover mode is read again on the next line after this lookup.
                AutodiscoverProvider.LookupConfig(sessionData.ConfigClient);
            }

            GetTokenResult result = null;

            if (sessionData.ConfigClient.Autodiscover == AutodiscoverMode.Success && !string.IsNullOrEmpty(sessionData.ConfigClient.AuthenticationServiceUrl))
            {
                logger.DebugFormat("Anmelde Server ist konfiguriert {0}...", sessionData.ConfigClient.AuthenticationServiceUrl);
                // Called only when autodiscovery succeeded and an authentication service URL is
                // known. Otherwise result stays null.
                result = SecurityTokenServiceProvider.GenerateSessionToken(sessionData);

                if (result.Success == true)
                {
                    logger.DebugFormat("Anmeldung am Anmelde Server ist erfolgreich.");
                    return result.Token;
                }
                else
                {
                    logger.DebugFormat("Anmeldung am Anmelde Server ist fehlgeschlagen. {0}", result);
                }
            }

            // A single sign-on login has no password to fall back on, so a missing token ends this
            // attempt with LoginFailedException.
            if (sessionData.LoginSingleSignOn == true)
            {
                // The service's own message is appended on a new line only when a result exists
                // and carries a message.
                throw new LoginFailedException("Die Anmeldung mit dem aktuellen Windows Benutzer ist fehlgeschlagen." + (result == null || string.IsNullOrEmpty(result.Message) ? "" : Environment.NewLine + result.Message));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the character mask sent by the server. Adapter_RequestScreenEvent loads it back
        /// into PresentationConfig.InvalidCharMask when that is still null.
        /// </summary>
        private void Adapter_InvalidCharSetEvent(object sender, InvalidCharSetEventArgs e)
        {
            logger.Debug("InvalidCharSetEvent vom Adapter empfangen...");
            logger.Debug("Die Liste der gültigen Zeichen werden gespeichert...");
            ResourceProvider.SaveInvalidCharSetMask(e.SessionData, e.InvalidCharMask);

            // The logged count is the number of true entries in the mask.
            logger.ClientFormat("Es wurden {0} gültige Zeichen gespeichert.", e.InvalidCharMask.Count(x => x == true));
        }

        /// <summary>
        /// Tells the adapter how large the table container of the newest screen is. It uses a size
        /// saved in the mask configuration when one exists, and otherwise has the view build the
        /// screen and measure it.
        /// </summary>
        private void Adapter_CTSRequestedEvent(object sender, ContainerSizeRequestedEventArgs e)
        {
            logger.Debug("CTSRequestedEvent vom Adapter empfangen...");
            this.ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            this.ReadAdditionalScreenStructureInfo(e.SessionData);

            // Expects at least one screen. Enumerable.Last throws on an empty list.
            ScreenStructure lastScreenStructure = e.SessionData.Screens.Last();
            if (lastScreenStructure.MaskPresentationConfig != null && lastScreenStructure.MaskPresentationConfig.ContainerSize > 0)
            {
                // A saved size greater than 0 wins. Policy application and the screen build are
                // then skipped in this handler.
                e.ContainerSize = lastScreenStructure.MaskPresentationConfig.ContainerSize;
            }
            else
            {
                // Policy runs before the build so that colors, hidden fields and added functions
                // affect the computed size. The PolicyApplied flag keeps later handlers from
                // applying it twice.
                this.CheckAndApplyPolicy(e.SessionData, lastScreenStructure);

                e.ContainerSize = this.View.BuildScreenAndCalcContainerSize(e.SessionData);
            }

            // The size the adapter received is also stored on the screen.
            lastScreenStructure.RequestedContainerSize = e.ContainerSize;
        }

        private void Adapter_XIXRequestedEvent(object sender, ExtendedIndexRequestedEventArgs e)
        {
            logger.Debug("XIXRequestedEvent vom Adapter empfangen...");
            // Copies the session's ExtendedIndex into the event, which the adapter reads back.
            e.ExtendedIndex = e.SessionData.ExtendedIndex;
        }

        /// <summary>
        /// Prepares and paints the newest screen. It loads settings, the character mask and icons,
        /// handles menu registration or policy and resource loading, and may return early with a
        /// LoadBinaryFileAction instead of painting. Otherwise it raises BeforePaintingScreen,
        /// takes the user's action from the view, raises BeforeSendingFields and writes legacy
        /// settings.
        /// </summary>
        private void Adapter_RequestScreenEvent(object sender, RequestScreenEventArgs e)
        {
            logger.Debug("RequestScreenEvent vom Adapter empfangen...");
            this.ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            this.ReadAdditionalScreenStructureInfo(e.SessionData);

            // The mask is loaded once and kept on PresentationConfig. On NotInCacheException it
            // stays null, so the next event tries again.
            if (e.SessionData.ConfigClient.PresentationConfig.InvalidCharMask == null)
            {
                logger.Debug("Die Liste der ungültigen Zeichen werden geladen...");
                try
                {
                    e.SessionData.ConfigClient.PresentationConfig.InvalidCharMask = ResourceProvider.LoadInvalidCharSetMask(e.SessionData);
                }
                catch (NotInCacheException ex)
                {
                    logger.DebugException(ex, "Die Liste der ungültigen Zeichen nicht geladen.");
                }
            }

            // Without any screen, the handler goes straight to painting.
            if (e.SessionData.Screens.Count > 0)
            {
                ScreenStructure lastScreenStructure = e.SessionData.Screens.Last();

                // Extract icon resources of the current screen structure (if any).
                foreach (ScreenFunction sf in lastScreenStructure.Elements.WhereScreenElement(x => x is ScreenFunction))
                {
                    if (sf.Icon != null)
                    {
                        ResourceProvider.UpdateResource(e.SessionData, sf.Icon);
                    }
                }

                // The Icon for the client main window.
                ResourceIcon mainIcon = ResourceIcon.GetResoure("64.ico");
                ResourceProvider.UpdateResource(e.SessionData, mainIcon);

                // A menu screen only shows a status and, the first time, loads its menu tree.
                // Policy and resource loading apply to non-menu screens only.
                if (lastScreenStructure is ScreenStructureMenu)
                {
                    ScreenStructureMenu screenStructure = lastScreenStructure as ScreenStructureMenu;
                    e.SessionData.Status = new ScreenStatus();
                    e.SessionData.Status.Text = "Der Menubaum wird geladen...";

                    // Calls the status handler directly, which also reloads the legacy settings
                    // and screen icons before the view shows the status.
                    this.Adapter_ShowStatusEvent(this, new NetworkClientEventArgs(e.SessionData));

                    // IsRegistered makes registration and the menu file load happen once per menu
                    // screen, even across several RequestScreen events.
                    if (screenStructure.IsRegistered == false)
                    {
                        string menufileUrl = string.Empty;

                        // Register current instance
                        ResourceProvider.RegisterInstance(e.SessionData);
                        // The flag is set before the load, so a failed menu file is not loaded
                        // again for this screen.
                        screenStructure.IsRegistered = true;

                        try
                        {
                            var menuTree = new ScreenMenuTree();
                            // The URL is fetched first so that the error message can name it. If
                            // fetching the URL itself fails, the message shows an empty URL.
                            menufileUrl = ResourceProvider.GetMenufileUrl(e.SessionData);
                            menuTree.Menufile = ResourceProvider.GetMenuFile(e.SessionData, menufileUrl);
                            screenStructure.Elements.Add(menuTree);
                        }
                        catch (Exception ex)
                        {
                            // Every load failure is rethrown as MenufileNotAvailableException. It
                            // leaves this handler before painting and goes back to the adapter.
                            throw new MenufileNotAvailableException(string.Format("Die Menudatei kann nicht geladen werden. {0}{1}{0}{0}Stellen sie sicher, dass der interne Webserver läuft und via {2} erreicht werden kann.", Environment.NewLine, ex.Message, menufileUrl));
                        }
                    }
                }
                else
                {
                    // Register current instance
                    ResourceProvider.RegisterInstance(e.SessionData);

                    // Move ScreenFunctionAdditional elements to end of list.
                    var temp = lastScreenStructure.Elements.WhereScreenElement(x => x is ScreenFunctionAdditional).Cast<ScreenFunctionAdditional>().ToList();
                    // RemoveAll followed by AddRange puts every ScreenFunctionAdditional at the
                    // end while keeping their relative order.
                    lastScreenStructure.Elements.RemoveAll(x => x is ScreenFunctionAdditional);
                    lastScreenStructure.Elements.AddRange(temp);

                    // Applied at most once per screen. If Adapter_CTSRequestedEvent already
                    // applied it, PolicyApplied makes this call do nothing.
                    this.CheckAndApplyPolicy(e.SessionData, lastScreenStructure);

                    // Only retrieve when needed.
                    if (e.CanRetrieveAdditionalData == true)
                    {
                        // A pending delayed download takes priority over painting. Its cache name
                        // is "IFS" plus the separator plus the file name, cleaned up, which is the
                        // same path Adapter_BinaryFileLoaded reads later.
                        if (!string.IsNullOrEmpty(e.SessionData.DelayedDownload))
                        {
                            e.SessionData.Status = new ScreenStatus();
                            e.SessionData.Status.Text = string.Format("Die Datei {0} wird heruntergeladen...", e.SessionData.DelayedDownload);
                            this.View.ShowStatus(e.SessionData);
                            // The status is cleared from SessionData right after it is shown, so
                            // later screens do not show it again.
                            e.SessionData.Status = null;

                            try
                            {
                                e.Action = new LoadBinaryFileAction()
                                {
                                    FileName = e.SessionData.DelayedDownload,
                                    TargetStream = ResourceProvider.SaveStreamToCache(e.SessionData, ResourceProvider.CleanUpFileName("IFS" + Path.DirectorySeparatorChar + e.SessionData.DelayedDownload))
                                };

                                // Returning here skips painting. The adapter receives only the
                                // load request, and Adapter_BinaryFileLoaded finishes the
                                // download.
                                return;
                            }
                            catch (Exception ex)
                            {
                                // DelayedDownload is not cleared on this path. After the error
                                // message, processing continues with resources and painting, and
                                // the next RequestScreen event tries the download again.
                                logger.DebugFormatException(ex, "Datei konnte nicht geladen werden. {0}", e.SessionData.DelayedDownload);
                                e.SessionData.Message = new ScreenMessage();
                                e.SessionData.Message.Text = string.Format("Datei konnte nicht geladen werden: {0}{1}{2}", e.SessionData.DelayedDownload, Environment.NewLine, ex.Message);
                                e.SessionData.Message.MessageType = MessageType.Error;
                                e.SessionData.Message.Buttons = MessageButtons.Back;
                                this.View.RequestScreen(e.SessionData);
                                e.SessionData.Message = null;
                            }
                        }

                        // Request icon resources of screen pages.
                        foreach (ScreenPages sp in lastScreenStructure.Elements.WhereScreenElement(x => x is ScreenPages))
                        {
                            // Page icons are refreshed only when additional data may be retrieved.
                            if (sp.Icon != null)
                            {
                                ResourceProvider.UpdateResource(e.SessionData, sp.Icon);
                            }
                        }

                        // Request image resources.
                        var images = lastScreenStructure.Elements.WhereScreenElement(x => x is ScreenImage && ((ScreenImage)x).Image == null);

                        // Only images whose Image is still null are visited. Once an image has a
                        // resource, later calls skip it.
                        foreach (ScreenImage screenImage in images)
                        {
                            // The resource is looked up in the session temp dir, where
                            // SaveStreamToCache also writes.
                            screenImage.Image = ResourceMultiSizeImage.GetResoure(screenImage.Name, ResourceProvider.GetSessionTempDir(e.SessionData));

                            if (screenImage.IfsImage == true)
                            {
                                // With BatchLoad the server handles the image through
                                // UpdateResource, and no load action is returned.
                                if (e.SessionData.IsFeatureSupported(ServerFeature.BatchLoad) == true)
                                {
                                    ResourceProvider.UpdateResource(e.SessionData, screenImage.Image);
                                }
                                else
                                {
                                    // Without BatchLoad, the cached file's length is compared with
                                    // the Size reported by the screen.
                                    screenImage.Image.LoadInfo();

                                    if (!string.IsNullOrWhiteSpace(screenImage.Name))
                                    {
                                        // When the cached file already has the reported size, it
                                        // is used as is and nothing is requested.
                                        if (screenImage.Image.Length != screenImage.Size)
                                        {
                                            // Request file from IFS only when the cached file changed in size.
                                            try
                                            {
                                                // Each event returns at most one image request.
                                                // Images not reached yet keep a null Image and are
                                                // handled on a later event. Pending is what
                                                // Adapter_BinaryFileLoaded later matches on.
                                                screenImage.Image.Status = AsyncResourceStatus.Pending;

                                                e.Action = new LoadBinaryFileAction()
                                                {
                                                    FileName = screenImage.Name,
                                                    TargetStream = ResourceProvider.SaveStreamToCache(e.SessionData, screenImage.Name)
                                                };

                                                return;
                                            }
                                            catch (SystemException ex)
                                            {
                                                // A failure to open the cache stream is only logged,
                                                // and the loop moves on to the next image.
                                                logger.DebugFormatException(ex, "Das Bild {0} kann im Cache nicht aktualisiert werden.", screenImage.Name);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A blank name cannot be requested, so the image is marked
                                        // LoadError at once.
                                        screenImage.Image.Status = AsyncResourceStatus.LoadError;
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Load Image from file name.
                                    screenImage.Image.FullPath = screenImage.Name;
                                    screenImage.Image.Timestamp = new FileInfo(screenImage.Name).CreationTime;
                                    screenImage.Image.Exists = true;
                                    screenImage.Image.Status = AsyncResourceStatus.Success;
                                }
                                catch (Exception ex)
                                {
                                    // An invalid path, for example, ends here and marks the image
                                    // LoadError.
                                    logger.DebugFormatException(ex, "Datei konnte nicht geladen werden. {0}", screenImage.Name);
                                    screenImage.Image.Status = AsyncResourceStatus.LoadError;
                                }
                            }
                        }

                        // Load icon resources for table container.
                        var container = lastScreenStructure.Elements.FindScreenElement(x => x is ScreenContainer) as ScreenContainer;

                        // Only the first container is checked for picture columns.
                        if (container != null)
                        {
                            // Each picture column's cells name their image in FirstLine.
                            foreach (var column in container.Columns.Where(x => x.DataType == DataType.Picture))
                            {
                                // Union also covers one level of sub-records and removes duplicate
                                // references.
                                foreach (var record in container.Records.Union(container.Records.SelectMany(x => x.SubRecords)))
                                {
                                    int index = container.Columns.IndexOf(column);

                                    // Records with fewer cells than the column index are skipped.
                                    if (record.Cells.Count > index)
                                    {
                                        var cell = record.Cells[index];

                                        // A cell that already has an image is not loaded again on
                                        // later calls.
                                        if (cell.Image == null)
                                        {
                                            // Load Image from file name.
                                            cell.Image = ResourceMultiSizeImage.GetResoure(cell.FirstLine);
                                            ResourceProvider.UpdateResource(e.SessionData, cell.Image);
                                        }
                                    }
                                }
                            }
                        }

                        // Load icon resources for Aufgabengruppenmenu.
                        foreach (ScreenAufgabengruppenItem aufgabenGruppe in lastScreenStructure.Elements.WhereScreenElement(x => x is ScreenAufgabengruppenItem))
                        {
                            // Task-group items, including those added by policy 'A' lines, get
                            // their icon refreshed on every call with additional data.
                            ResourceProvider.UpdateResource(e.SessionData, aufgabenGruppe.Icon);
                        }
                    }
                }
            }

            // Notify subscribers that the screen will be painted.
            this.OnBeforePaintingScreen(new NetworkClientEventArgs(e.SessionData));

            // Render the actual screen structure.
            e.Action = this.View.RequestScreen(e.SessionData);

            // Notify subscribers about field content will be send to the AS400.
            this.OnBeforeSendingFields(new NetworkClientEventArgs(e.SessionData));

            // Write association specific data to local filesystem.
            this.WriteLegacyPresentationConfigIfNeeded(e.SessionData);
        }

        /// <summary>
        /// Before showing the status, it loads settings and icons for the newest screen so the view
        /// can draw the status with them.
        /// </summary>
        private void Adapter_ShowStatusEvent(object sender, NetworkClientEventArgs e)
        {
            logger.Debug("ShowStatusEvent vom Adapter empfangen...");
            this.ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            this.ReadAdditionalScreenStructureInfo(e.SessionData);
            this.View.ShowStatus(e.SessionData);
        }

        /// <summary>
        /// After a successful login, saves a manual login as a stored configuration, then hides the
        /// login view and raises LoggedOn.
        /// </summary>
        private void Adapter_LoggedOn(object sender, NetworkClientEventArgs e)
        {
            logger.Debug("LoggedOn vom Adapter empfangen...");
            logger.Client("Das Login war erfolgreich!");

            if (e.SessionData.LoginManual == true)
            {
                // Looks for a stored configuration with the same address, port and library,
                // compared exactly. This relies on CollectLoginData having set
                // LastUsedConfiguration.
                ConfigClient configClient = loginInformation.Configurations
                    .FirstOrDefault(x => x.ServerAddress == loginInformation.LastUsedConfiguration.ServerAddress
                            && x.Port == loginInformation.LastUsedConfiguration.Port
                            && x.Library == loginInformation.LastUsedConfiguration.Library);

                if (configClient == null)
                {
                    // A new combination is added to Configurations before it is saved.
                    configClient = new ConfigClient()
                    {
                        ServerAddress = loginInformation.LastUsedConfiguration.ServerAddress,
                        Port = loginInformation.LastUsedConfiguration.Port,
                        Library = loginInformation.LastUsedConfiguration.Library
                    };

                    loginInformation.Configurations.Add(configClient);
                }

                configClient.LastUserId = e.SessionData.LoginUserId;
                // The configuration takes its Name from LastUsedConfiguration and is stamped with
                // the current time before it is saved.
                configClient.Name = loginInformation.LastUsedConfiguration.Name;
                configClient.LastUsedDate = DateTime.Now;

                ResourceProvider.SaveLoginInformation(loginInformation);
            }

            // Hide login form
            this.View.HideLogin(e.SessionData);
            // LoggedOn is raised after the login view is hidden, whether the login was manual or
            // automatic.
            this.OnLoggedOn(e);
        }

        /// <summary>
        /// Replaces variables in SessionData.Command and runs the result. A failure is shown to the
        /// user as an error message, and the session goes on.
        /// </summary>
        private void Adapter_ExecuteCommand(object sender, NetworkClientEventArgs e)
        {
            logger.Debug("ExecuteCommand vom Adapter empfangen...");
            this.ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            this.ReadAdditionalScreenStructureInfo(e.SessionData);

            // No CurrentScreen or CurrentRecord is set here. As a result, %pgm% becomes
            // LoginProgram, each %fld token falls back to its default and %key% becomes empty.
            var rve = new ReplaceVarsEventArgs(e.SessionData)
            {
                SourceString = e.SessionData.Command
            };

            this.Adapter_ReplaceVars(this, rve);

            try
            {
                // The fully replaced command is passed on. The error text below repeats it so the
                // user can see what was run.
                ResourceProvider.ExecuteCommand(e.SessionData, rve.TargetString);
            }
            catch (Exception ex)
            {
                logger.DebugException(ex, "Der Befehl kann nicht ausgeführt werden. Fehlgeschlagener Befehl:" + rve.TargetString);
                e.SessionData.Message = new ScreenMessage();
                e.SessionData.Message.MessageType = MessageType.Error;
                e.SessionData.Message.Text = "Der Befehl kann nicht ausgeführt werden: " + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Fehlgeschlagener Befehl:" + Environment.NewLine + rve.TargetString;
                this.View.RequestScreen(e.SessionData);
                e.SessionData.Message = null;
            }
        }

        private void Adapter_ClearRememberedLogin(object sender, NetworkClientEventArgs e)
        {
            logger.Debug("ClearRememberedLogin vom Adapter empfangen...");
            // Passes the request straight to ResourceProvider.ClearRememberedLogin with the
            // session data; nothing is kept in this class.
            ResourceProvider.ClearRememberedLogin(e.SessionData);
        }

        private void Adapter_PolicyReceived(object sender, NetworkClientEventArgs e)
        {
            // Stores the session's policy lines. CheckAndApplyPolicy reads this store through
            // ReadPolicy only while SessionData.Policy is null.
            ResourceProvider.WritePolicy(e.SessionData, e.SessionData.Policy.ToArray());
        }

        /// <summary>
        /// Replaces the placeholders in SourceString in a fixed order: %lib%, %adr%, %usr%, %pgm%,
        /// %ddxp%, each %fld...%, %key%, each %spl...%, and finally
        /// ResourceProvider.ReplaceVariables. Any exception is wrapped with the partly replaced
        /// string. TargetString is set only on success.
        /// </summary>
        private void Adapter_ReplaceVars(object sender, ReplaceVarsEventArgs e)
        {
            string result = e.SourceString;

            try
            {
                // string.Replace with a null new value removes the token, so a missing library,
                // address or user id leaves nothing in its place.
                result = result
                   .Replace("%lib%", e.SessionData.ConfigClient.Library)
                   .Replace("%adr%", e.SessionData.ConfigClient.ServerAddress)
                   .Replace("%usr%", e.SessionData.LoginUserId);

                if (e.CurrentScreen != null)
                {
                    // With a current screen, %pgm% becomes that screen's program name. Without one
                    // it becomes the session's LoginProgram.
                    result = result.Replace("%pgm%", e.CurrentScreen.ProgramName);
                }
                else
                {
                    result = result.Replace("%pgm%", e.SessionData.LoginProgram);
                }

                if (result.Contains("%ddxp%"))
                {
                    result = result.Replace("%ddxp%", e.SessionData.ConfigClient.Name);
                }

                // A token reads %fldNAME=default%. For "x %fldKUNDE=0% y", replacement is
                // "%fldKUNDE", fieldname is "KUNDE" and the default is "0".
                while (result.Contains("%fld"))
                {
                    int s = result.IndexOf("%fld");
                    // The closing percent sign is required. Without one, e1 is -1, Substring
                    // throws, and the catch below wraps the error.
                    int e1 = result.IndexOf("%", s + 1);
                    string replacement = result.Substring(s, e1 - s);
                    string fieldname = replacement.Substring(4);
                    string defaultvalue = "";

                    if (fieldname.Contains("="))
                    {
                        int ix = fieldname.IndexOf("=");
                        defaultvalue = fieldname.Substring(ix + 1);
                        fieldname = fieldname.Substring(0, ix);
                    }

                    if (e.CurrentScreen != null)
                    {
                        // Both sides are upper-cased, so matching field names ignores case.
                        fieldname = fieldname.ToUpperInvariant();

                        var field = e.CurrentScreen.Elements.FindScreenField(x => x.Name.ToUpperInvariant() == fieldname);

                        if (field != null)
                        {
                            // A blank field value keeps the default, so "%fldKUNDE=0%" becomes "0"
                            // when KUNDE is empty.
                            if (!string.IsNullOrWhiteSpace(field.Data))
                            {
                                defaultvalue = field.Data;
                            }
                        }
                    }

                    // Replace removes every identical occurrence at once, so the while loop ends
                    // once no %fld is left.
                    result = result.Replace(replacement + "%", defaultvalue);
                }

                // %key% becomes the current record's Key, or an empty string when there is no
                // record.
                if (e.CurrentRecord != null)
                {
                    result = result.Replace("%key%", e.CurrentRecord.Key);
                }
                else
                {
                    result = result.Replace("%key%", "");
                }

                // A token reads %splCOL:FROM:TO=default%, with a 1-based column and character
                // positions. A missing part or a non-number throws, and the catch wraps the error.
                while (result.Contains("%spl"))
                {
                    int s = result.IndexOf("%spl");
                    int e1 = result.IndexOf("%", s + 1);
                    string replacement = result.Substring(s, e1 - s);
                    string splitter = replacement.Substring(4);
                    string defaultvalue = "";

                    if (splitter.Contains("="))
                    {
                        int ix = splitter.IndexOf("=");
                        defaultvalue = splitter.Substring(ix + 1);
                        splitter = splitter.Substring(0, ix);
                    }

                    if (e.CurrentRecord != null)
                    {
                        string[] splitinfo = splitter.Split(':');
                        int columnIndex = Convert.ToInt32(splitinfo[0], NumberFormatInfo.InvariantInfo);
                        int from = Convert.ToInt32(splitinfo[1], NumberFormatInfo.InvariantInfo);
                        int to = Convert.ToInt32(splitinfo[2], NumberFormatInfo.InvariantInfo);

                        // The column must exist. Otherwise the default stays and the missing
                        // column is logged.
                        if (e.CurrentRecord.Cells.Count >= columnIndex)
                        {
                            // The value is padded to TO so the substring always fits. For cell
                            // "ABCDEFG" and "%spl2:3:5%", Substring(2, 3) yields "CDE".
                            string value = e.CurrentRecord.Cells[columnIndex - 1].FirstLine.PadRight(to);

                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                // Values are trimmed. A short cell such as "AB" with positions 3
                                // to 5 yields an empty string.
                                defaultvalue = value.Substring(from - 1, to - from + 1).Trim();
                            }
                        }
                        else
                        {
                            logger.DebugFormat("Die Spalte Nummer {0} existiert nicht.", columnIndex);
                        }
                    }

                    result = result.Replace(replacement + "%", defaultvalue);
                }

                // Placeholders not handled above are passed on to
                // ResourceProvider.ReplaceVariables last.
                result = ResourceProvider.ReplaceVariables(e.SessionData, result);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Fehler beim Ersetzen der Ersatzvariabeln {0}", result), ex);
            }

            // Callers read TargetString afterwards. When an exception occurred, the wrapped error
            // propagates instead.
            e.TargetString = result;
        }

        /// <summary>
        /// Starts a record download. It prepares the view, opens a new temp file, and writes the
        /// first record, which arrives in FileDownloadData together with this event.
        /// </summary>
        private void Adapter_FileDownloadStarted(object sender, NetworkClientEventArgs e)
        {
            this.ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            this.ReadAdditionalScreenStructureInfo(e.SessionData);

            this.View.Setup(e.SessionData);

            // Download the file into a temporary file.
            this.fileDownloadName = ResourceProvider.GetTempFile();
            // The FileStream is created with FileMode.Create, so any earlier content of the temp
            // file is replaced. Records are written with Encoding.Default.
            this.fileDownloadWriter = new StreamWriter(new FileStream(this.fileDownloadName, FileMode.Create), Encoding.Default);
            this.fileDownloadWriter.WriteLine(e.SessionData.FileDownloadData);
        }

        private void Adapter_FileDownloadRecordReceived(object sender, NetworkClientEventArgs e)
        {
            // Each further record is appended as its own line, in the order the adapter delivers
            // them.
            this.fileDownloadWriter.WriteLine(e.SessionData.FileDownloadData);
        }

        /// <summary>
        /// Closes the collected download and turns it into the target file. It decides between
        /// data-only, variable and fixed list formats, a direct target or a save dialog, then
        /// converts. Dialog runs repeat until a conversion succeeds or the user cancels.
        /// </summary>
        private void Adapter_FileDownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            // Closing the writer flushes all records to disk before FileConverter reads the file.
            this.fileDownloadWriter.Close();

            bool dataOnly = false;
            bool variable = false;
            bool direct = false;

            string fileType = null;
            string filename = null;

            ScreenDialogSave saveDialogValue = null;
            DialogAction dialogAction = null;
            ConfigPresentationMask maskPresentationConfig = null;
            ScreenStructure lastScreenStructure = null;            

            // The last screen's mask configuration supplies and stores the last used file name.
            // Without any screen, both stay null.
            if (e.SessionData.Screens.Count > 0)
            {
                lastScreenStructure = e.SessionData.Screens.Last();
                maskPresentationConfig = lastScreenStructure.MaskPresentationConfig;
            }

            // List variants "@C", "@D" and "@E" download raw data, "@V" uses the variable
            // converter, and any other value is a fixed-format list.
            if (e.FileDownloadParameter.Listenvariante == "@C" || e.FileDownloadParameter.Listenvariante == "@D" || e.FileDownloadParameter.Listenvariante == "@E")
            {
                dataOnly = true;
            }
            else if (e.FileDownloadParameter.Listenvariante == "@V")
            {
                variable = true;
            }

            // If a target file is present in download parameters we don't need a save dialog
            if (!string.IsNullOrEmpty(e.FileDownloadParameter.Zieldatei))
            {
                // A leading "?" turns the target into a suggestion only, and the dialog is still
                // shown. For example, "?C:\out\a.xml" suggests "C:\out\a.xml". Without "?", the
                // file is written directly with no dialog.
                if (e.FileDownloadParameter.Zieldatei.StartsWith("?"))
                {
                    filename = e.FileDownloadParameter.Zieldatei.Substring(1);
                }
                else
                {
                    filename = e.FileDownloadParameter.Zieldatei;
                    direct = true;
                }

                // The target name may contain variables such as %fld tokens, which are resolved
                // against the last screen.
                var rve = new ReplaceVarsEventArgs(e.SessionData)
                {
                    CurrentScreen = lastScreenStructure,
                    SourceString = filename
                };

                this.Adapter_ReplaceVars(this, rve);
                filename = rve.TargetString;

                // The extension without its dot becomes the file type, so "a.xlsx" gives "xlsx".
                // This is the type used for direct targets.
                fileType = Path.GetExtension(filename);
                if (fileType.StartsWith("."))
                {
                    fileType = fileType.Substring(1);
                }
            }

            // Save only needed if destination is a prompt dialog
            if (direct == false)
            {
                // Ask the user where to store the target file and present a suggetion for a filename.
                saveDialogValue = new ScreenDialogSave();
                // The dialog settings are built once and reused by each run of the loop below.
                saveDialogValue.Title = "Datei speichern unter...";

                // Use the filename parameter or the file last used.
                if (string.IsNullOrEmpty(filename))
                {
                    // Without a given name, the dialog suggests the file last used for this mask,
                    // if there is one.
                    if (maskPresentationConfig != null)
                    {
                        saveDialogValue.Filename = maskPresentationConfig.LastUsedFileMakerFile;
                    }
                }
                else
                {
                    saveDialogValue.Filename = filename;
                }

                // Data-only downloads offer only "all files" and open in their own last folder.
                if (dataOnly == true)
                {
                    saveDialogValue.Filter = C_FILTER_ALL;
                    saveDialogValue.InitialDir = e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerPathDat;
                }
                else
                {
                    saveDialogValue.Filter = variable == true ? C_FILTER_FORMATS_VARIABLE : C_FILTER_FORMATS;
                    saveDialogValue.InitialDir = e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerPath;

                    if (!string.IsNullOrEmpty(fileType))
                    {
                        // Counts the entries before the first one ending with the type and halves
                        // the count, rounding up. For "xml" in C_FILTER_FORMATS, five entries come
                        // before "*.xml", so (5+1)/2 gives index 3.
                        saveDialogValue.FilterIndex = ((variable == true ? C_FILTER_FORMATS_VARIABLE : C_FILTER_FORMATS).Split('|').TakeWhile(x => !x.EndsWith(fileType)).Count() + 1) / 2;
                    }
                    else
                    {
                        // Without a type, the dialog reopens on the last filter used.
                        saveDialogValue.FilterIndex = e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerFilterIndex;
                    }
                }
            }

            // Show a dialog repeatedly until conversion succeeds or the user cancels.
            do
            {
                // Present save dialog if needed 
                if (direct == false)
                {
                    // Shown once per run of the loop, so a failed conversion reopens the dialog
                    // with the previous choice.
                    var dlg = this.View.ShowDialog(e.SessionData, saveDialogValue);

                    // Any result other than a DialogAction means the user cancelled.
                    if (dlg is DialogAction)
                    {
                        dialogAction = dlg as DialogAction;
                        filename = dialogAction.File;

                        if (dataOnly == true)
                        {
                            // Data-only downloads always use the type "DAT", whatever extension
                            // was typed.
                            fileType = "DAT";
                        }
                        else
                        {
                            // Reverses the mapping: index n gives entry 2n-1 minus its "*."
                            // prefix. Index 3 gives "*.xml" and then "xml". Index 2 gives "csv",
                            // which the next check turns into "csvc".
                            fileType = (variable == true ? C_FILTER_FORMATS_VARIABLE : C_FILTER_FORMATS).Split('|').Skip(dialogAction.FilterIndex * 2 - 1).FirstOrDefault().Substring(2);
                        }

                        // Filter index "2" is csvc
                        if (dialogAction.FilterIndex == 2)
                        {
                            fileType = "csvc";
                        }

                        // Only the file name and index are kept for a reopened dialog. The folder
                        // comes from InitialDir.
                        saveDialogValue.Filename = Path.GetFileName(dialogAction.File);
                        saveDialogValue.FilterIndex = dialogAction.FilterIndex;
                    }
                    else
                    {
                        // Downloadprocess canceled, do nothing.
                        fileType = "";
                        // Leaves the loop without converting. The temp file of records stays on
                        // disk.
                        break;
                    }
                }

                // Show progress status.
                e.SessionData.Status = new ScreenStatus();
                // The status is shown and then removed from SessionData so later screens do not
                // show it again.
                e.SessionData.Status.Text = "Die Zieldatei wird erstellt...";
                this.View.ShowStatus(e.SessionData);
                e.SessionData.Status = null;

                try
                {
                    // Export content to external fileformat.
                    using (ITargetFile fileMakerFile = TargetFileFactory.GetInstance(fileType))
                    {
                        // The factory picks the writer from the type string. The using block
                        // disposes the writer before the success message is shown.
                        fileMakerFile.Init(filename, e.FileDownloadParameter.ProgrammName, e.FileDownloadParameter.Listenvariante);

                        if (variable == true)
                        {
                            // "@V" lists go through ConvertFileVariable, and all other lists
                            // through ConvertFile.
                            FileConverter.ConvertFileVariable(this.fileDownloadName, fileMakerFile);
                        }
                        else
                        {
                            FileConverter.ConvertFile(this.fileDownloadName, fileMakerFile);
                        }
                    }

                    // Settings are updated and the open question is asked only for files chosen in
                    // the dialog. Direct targets are written silently.
                    if (direct == false)
                    {
                        // Update lastpath settings for next time saving...
                        if (dataOnly == true)
                        {
                            // Data-only files keep their own last folder. Formatted exports store
                            // both the folder and the filter index.
                            e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerPathDat = Path.GetDirectoryName(dialogAction.File);
                        }
                        else
                        {
                            e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerFilterIndex = dialogAction.FilterIndex;
                            e.SessionData.ConfigClient.PresentationConfig.LastUsedFileMakerPath = Path.GetDirectoryName(dialogAction.File);
                        }

                        if (maskPresentationConfig != null)
                        {
                            // The mask remembers the file name only, which the next dialog for
                            // this mask suggests.
                            maskPresentationConfig.LastUsedFileMakerFile = Path.GetFileName(dialogAction.File);
                        }

                        // Show external file to user.
                        e.SessionData.Message = new ScreenMessage();
                        e.SessionData.Message.Text = string.Format("Die Datei wurde nach '{0}' gespeichert. Wollen Sie diese jetzt öffnen?", filename);
                        e.SessionData.Message.MessageType = MessageType.DelayedDownloadComplete;
                        e.SessionData.Message.Buttons = MessageButtons.Question;
                        // The question is shown with type DelayedDownloadComplete.
                        MessageAction ma = this.View.RequestScreen(e.SessionData) as MessageAction;

                        if (ma != null && ma.Answer == MessageAnswer.Yes)
                        {
                            // The file is opened with a START command made from the raw file name,
                            // without variable replacement.
                            ResourceProvider.ExecuteCommand(e.SessionData, "START " + filename);
                        }

                        e.SessionData.Message = null;
                    }

                    // Finish processing if conversion succeeded.
                    break;
                }
                catch (Exception ex)
                {
                    // For dialog targets the loop runs again after the message. For direct targets
                    // the while condition is false, so exactly one attempt is made.
                    logger.DebugException(ex, "Fehler im File Maker.");
                    e.SessionData.Message = new ScreenMessage();
                    e.SessionData.Message.Text = string.Format("Die Datei konnte nicht exportiert werden: {0}{1}", Environment.NewLine, ex.Message);
                    e.SessionData.Message.MessageType = MessageType.Error;
                    e.SessionData.Message.Buttons = MessageButtons.Back;
                    this.View.RequestScreen(e.SessionData);
                    e.SessionData.Message = null;
                }
            }
            while (direct == false);
        }

        private void Adapter_CreateShellLink(object sender, CreateShellLinkEventArgs e)
        {
            // Forwards the shell link request for FileName to
            // ResourceProvider.CreateMultimediaShellLink.
            ResourceProvider.CreateMultimediaShellLink(e.SessionData, e.FileName);
        }

        private void Adapter_ClearFolder(object sender, ClearFolderEventArgs folderEventArgs)
        {
            // Only the SessionData is passed on; the folder to clear is chosen by
            // ResourceProvider.ClearMultimediaFolder.
            ResourceProvider.ClearMultimediaFolder(folderEventArgs.SessionData);
        }

        /// <summary>
        /// Finishes a binary load that the adapter made in response to a LoadBinaryFileAction. For
        /// a delayed download, it saves, opens or prints the cached file and then clears the
        /// request. Otherwise it marks the pending screen image with the same name as loaded or
        /// failed, depending on the cached length.
        /// </summary>
        private void Adapter_BinaryFileLoaded(object sender, BinaryFileLoadedEventArgs e)
        {
            this.ReadLegacyPresentationConfigIfNeeded(e.SessionData);
            this.ReadAdditionalScreenStructureInfo(e.SessionData);

            if (!string.IsNullOrEmpty(e.SessionData.DelayedDownload))
            {
                // Load the downloaded file from the cache.
                Resource file = Resource.GetResoure(ResourceProvider.CleanUpFileName("IFS" + Path.DirectorySeparatorChar + e.FileName), ResourceProvider.GetSessionTempDir(e.SessionData));
                // LoadInfo fills Length and FullPath of the cached file. A length of 0 counts as a
                // failed download.
                file.LoadInfo();

                if (file.Length > 0)
                {
                    // Prompt asks where to save the file, while the other actions hand it to a
                    // shell command.
                    if (e.SessionData.DelayedDownloadAction == DelayedDownloadAction.Prompt)
                    {
                        bool repeat = true;

                        do
                        {
                            try
                            {
                                var saveDialogValue = new ScreenDialogSave();
                                saveDialogValue.Title = "Datei speichern unter...";
                                saveDialogValue.Filter = C_FILTER_ALL;
                                saveDialogValue.Filename = Path.GetFileName(e.FileName);
                                // LastUsedSavePath stores a full file path, as set below, so only
                                // its folder is used as the start folder.
                                saveDialogValue.InitialDir = Path.GetDirectoryName(e.SessionData.ConfigClient.PresentationConfig.LastUsedSavePath);

                                var sf = this.View.ShowDialog(e.SessionData, saveDialogValue);

                                if (sf is DialogAction)
                                {
                                    DialogAction action = sf as DialogAction;

                                    // File.Move does not overwrite, so an existing target is
                                    // deleted first.
                                    if (File.Exists(action.File))
                                    {
                                        File.Delete(action.File);
                                    }

                                    // The file is moved out of the cache. A cancelled dialog
                                    // leaves it in the cache.
                                    File.Move(file.FullPath, action.File);
                                    e.SessionData.ConfigClient.PresentationConfig.LastUsedSavePath = action.File;
                                }

                                // Reached after a move or a cancel. An exception skips this line,
                                // so the dialog is shown again until the user saves or cancels.
                                repeat = false;
                            }
                            catch (Exception ex)
                            {
                                logger.DebugException(ex, "Fehler beim Datendownload DOWNLOADPROMPT.");
                                e.SessionData.Message = new ScreenMessage();
                                e.SessionData.Message.Text = string.Format("Die Datei konnte nicht gespeichert werden: {0}{1}", Environment.NewLine, ex.Message);
                                e.SessionData.Message.MessageType = MessageType.Error;
                                e.SessionData.Message.Buttons = MessageButtons.Back;
                                this.View.RequestScreen(e.SessionData);
                                e.SessionData.Message = null;
                            }
                        }
                        while (repeat);
                    }
                    else
                    {
                        // Other actions open the file with START, and the Print action uses PRINT
                        // instead.
                        string shellArgument = "START " + file.FullPath;

                        if (e.SessionData.DelayedDownloadAction == DelayedDownloadAction.Print)
                        {
                            shellArgument = "PRINT " + file.FullPath;
                        }

                        // The command goes through variable replacement with no screen or record
                        // set before it runs.
                        var rve = new ReplaceVarsEventArgs(e.SessionData);
                        rve.SourceString = shellArgument;
                        this.Adapter_ReplaceVars(this, rve);
                        shellArgument = rve.TargetString;

                        ResourceProvider.ExecuteCommand(e.SessionData, shellArgument);
                    }
                }
                else
                {
                    // A zero-length file is reported to the user and is neither saved nor opened.
                    e.SessionData.Message = new ScreenMessage();
                    e.SessionData.Message.Text = string.Format("Die Datei {0} konnte nicht empfangen werden, die Dateigrösse ist 0 bytes.", e.FileName);
                    e.SessionData.Message.MessageType = MessageType.Error;
                    e.SessionData.Message.Buttons = MessageButtons.Back;
                    this.View.RequestScreen(e.SessionData);
                    e.SessionData.Message = null;
                }

                // Cleared on every path of this branch, so the next RequestScreen event does not
                // request the download again.
                e.SessionData.DelayedDownload = null;
                e.SessionData.DelayedDownloadAction = DelayedDownloadAction.None;
            }
            else
            {
                // Retrieve the last image only.
                if (e.SessionData.Screens.Count > 0)
                {
                    ScreenStructure lastScreenStructure = e.SessionData.Screens.Last();
                    // Matches the ScreenImage marked Pending whose Name equals the loaded file
                    // name, as set in Adapter_RequestScreenEvent.
                    ScreenImage sc = lastScreenStructure.Elements.FindScreenElement(x => x is ScreenImage && ((ScreenImage)x).Image.Status == AsyncResourceStatus.Pending && x.Name == e.FileName) as ScreenImage;

                    if (sc != null)
                    {
                        // The cached file is checked by length only: 0 marks LoadError, and any
                        // other length marks Success.
                        Resource r = Resource.GetResoure(e.FileName, ResourceProvider.GetSessionTempDir(e.SessionData));
                        r.LoadInfo();

                        if (r.Length == 0)
                        {
                            sc.Image.Status = AsyncResourceStatus.LoadError;
                        }
                        else
                        {
                            sc.Image.Status = AsyncResourceStatus.Success;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Supplies a stream for a file the adapter asks for. It resolves the name with variables,
        /// finds the file locally or in the session cache, and then either runs a native import
        /// (PLUS or Excel-to-XML) or reads the file as is. When no file is found, BinaryStream is
        /// left unset.
        /// </summary>
        private void Adapter_BinaryFileRequested(object sender, BinaryFileRequestedEventArgs e)
        {
            var rve = new ReplaceVarsEventArgs(e.SessionData);
            rve.SourceString = e.FileName;
            this.Adapter_ReplaceVars(this, rve);
            string fileName = rve.TargetString;

            bool fileExists = false;

            // File.Exists resolves a relative name against the current working directory first.
            // Only when that fails is the session temp dir tried.
            if (File.Exists(fileName))
            {
                fileExists = true;
            }
            else
            {
                // Check if file exists in cache.
                if (File.Exists(Path.Combine(ResourceProvider.GetSessionTempDir(e.SessionData), fileName)))
                {
                    fileName = Path.Combine(ResourceProvider.GetSessionTempDir(e.SessionData), fileName);
                    fileExists = true;
                }
            }

            if (fileExists)
            {
                switch (e.Convert)
                {
                    case ImportConvertMode.Plus:
                        // ELVAZO PLUS write a file with list of multimedia files to a working directory,
                        // this file and directory need to exist in advance.
                        try
                        {
                            // The import is handed a list file in the session temp dir and a
                            // working dir created for the current time.
                            string elvazoPlusFile = Path.Combine(ResourceProvider.GetSessionTempDir(e.SessionData), "DIASPLUS.TXT");
                            string elvazoPlusWorkingDir = ResourceProvider.CreateTempWorkingDir(e.SessionData, DateTime.Now);
                            // All three paths are quoted and built with the invariant culture.
                            string elvazoPlusCommand = string.Format(CultureInfo.InvariantCulture, "PLUS \"{0}\" \"{1}\" \"{2}\"", elvazoPlusFile, fileName, elvazoPlusWorkingDir);

                            try
                            {
                                // Execute native import DLL.
                                ResourceProvider.CallElvazoImport(elvazoPlusCommand);
                            }
                            catch (NetworkClientException ncex)
                            {
                                // Show message box and continue normal processing.
                                e.SessionData.Message = new ScreenMessage();
                                e.SessionData.Message.Text = ncex.Message;
                                e.SessionData.Message.MessageType = MessageType.Error;
                                e.SessionData.Message.Buttons = MessageButtons.Back;
                                this.View.RequestScreen(e.SessionData);
                                e.SessionData.Message = null;
                            }

                            // ELVAZO.IS for Windows expects a list of full qualified image names to be read from the specified file.
                            string[] imageFileNames = Directory.EnumerateFiles(elvazoPlusWorkingDir).ToArray();
                            // The StreamWriter is not disposed, so the MemoryStream stays open for
                            // the caller.
                            e.BinaryStream = new MemoryStream();
                            StreamWriter writer = new StreamWriter(e.BinaryStream);

                            string officeFileSystemName = string.Empty;
                            foreach (var imageFileName in imageFileNames)
                            {
                                // Each line holds the name without its extension, padded with
                                // PadExactRight(10), followed by the path. Path.Combine returns
                                // the enumerated file path as is, because that path is already
                                // rooted.
                                officeFileSystemName = Path.GetFileNameWithoutExtension(imageFileName);

                                // ELVAZO.IS for System i Reads one character before image name, this causes ELVAZO.IS for Widnows to interprete image name as path and cause old/wrong images to be loaded.
                                // Filename is indexed by unique image number inside Office and must be 10 characters, path from ELVAZO PLUS (right side).
                                writer.WriteLine(officeFileSystemName.PadExactRight(10) + Path.Combine(elvazoPlusWorkingDir, imageFileName));
                            }

                            // Flush pushes the buffered lines into the stream, and Position = 0
                            // lets the caller read from the beginning.
                            writer.Flush();
                            e.BinaryStream.Position = 0;
                        }
                        catch (NotSupportedException ex)
                        {
                            // In this case we can not use a placeholder image as replacement, we show the error and abort menu setup process.
                            e.SessionData.Message = new ScreenMessage() { Text = ex.Message, Buttons = MessageButtons.Back, MessageType = MessageType.Error };
                            // The NotSupportedException message is shown with a Back button, and
                            // the handler then returns.
                            this.View.RequestScreen(e.SessionData);
                            e.SessionData.Message = null;
                        }

                        break;

                    case ImportConvertMode.MSExcel:
                        // Encapsulate native library call to ELVAZO4VCSHARP.DLL (LegacyImporter library).
                        try
                        {
                            // Create a TempFile and try to convert the content of the requested MSExcelFile into a binary stream.
                            string outputFileName = ResourceProvider.GetTempFile();
                            // The converter writes its XML output to a fresh temp file, which is
                            // then loaded as the stream.
                            string argument = string.Format(CultureInfo.InvariantCulture, "MSEXCELTOXML \"{0}\" \"{1}\"", fileName, outputFileName);

                            try
                            {
                                // Execute native import DLL.
                                ResourceProvider.CallElvazoImport(argument);
                            }
                            catch (NetworkClientException ncex)
                            {
                                // Show message box and continue normal processing.
                                e.SessionData.Message = new ScreenMessage();
                                // A failed import is reported. The code below still tries to load
                                // the output file.
                                e.SessionData.Message.Text = ncex.Message;
                                e.SessionData.Message.MessageType = MessageType.Error;
                                e.SessionData.Message.Buttons = MessageButtons.Back;
                                this.View.RequestScreen(e.SessionData);
                                e.SessionData.Message = null;
                            }

                            // Get binary content of XML file from import DLL and set BynaryStream instance property.
                            e.BinaryStream = ResourceProvider.LoadLocalFileStream(outputFileName);
                        }
                        catch (NotSupportedException ex)
                        {
                            // In this case we can not use a placeholder image as replacement, we show the error and abort menu setup process.
                            e.SessionData.Message = new ScreenMessage() { Text = ex.Message, Buttons = MessageButtons.Back, MessageType = MessageType.Error };
                            this.View.RequestScreen(e.SessionData);
                            e.SessionData.Message = null;
                        }

                        break;

                    default:
                        // Default import from local filesystem without native library call.
                        try
                        {
                            // The default mode reads the local file as is. Failures are only
                            // logged and leave BinaryStream unset.
                            e.BinaryStream = ResourceProvider.LoadLocalFileStream(fileName);
                        }
                        catch (Exception ex)
                        {
                            logger.DebugFormatException(ex, "Die angeforderte Datei '{0}' kann nicht verarbeitet werden.", fileName);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Copies a file that may contain variables to DestinationFile. An existing target is
        /// handled according to Mode. The final destination name is reported in
        /// DestinationFileName, which stays unset when the source is missing or the copy throws.
        /// </summary>
        private void Adapter_FileCopyRequestedEvent(object sender, FileCopyRequestedEventArgs e)
        {
            var rve = new ReplaceVarsEventArgs(e.SessionData);
            rve.SourceString = e.SourceFile;
            this.Adapter_ReplaceVars(this, rve);
            // Only the source name goes through variable replacement. The destination is used
            // exactly as given.
            string sourceFileName = rve.TargetString;
            string destinationFileName = e.DestinationFile;

            bool fileExists = false;

            // As for binary requests, the source is looked up relative to the working directory
            // first and then in the session cache.
            if (File.Exists(sourceFileName))
            {
                fileExists = true;
            }
            else
            {
                // Check if file exists in cache.
                if (File.Exists(Path.Combine(ResourceProvider.GetSessionTempDir(e.SessionData), sourceFileName)))
                {
                    sourceFileName = Path.Combine(ResourceProvider.GetSessionTempDir(e.SessionData), sourceFileName);
                    fileExists = true;
                }
            }


            if (fileExists)
            {
                try
                {
                    bool fileToCheckExistance = File.Exists(destinationFileName);

                    // Appends _1, _2 and so on until the name is free. If "a.pdf" and "a_1.pdf"
                    // exist, the copy becomes "a_2.pdf".
                    if (fileToCheckExistance == true && e.Mode == FileCopyMode.MakeAlternateFileName)
                    {
                        logger.DebugFormat("Die Datei existiert bereits in am Ziel, ein freier Dateiname wird gesucht '{0}'.", destinationFileName);
                        string destinationFilePath = Path.GetDirectoryName(destinationFileName);
                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(destinationFileName);
                        string fileExtension = Path.GetExtension(destinationFileName);
                        int availableCopy = 0;

                        do
                        {
                            availableCopy++;
                            destinationFileName = Path.Combine(destinationFilePath, fileNameWithoutExtension + "_" + availableCopy + fileExtension);
                            fileToCheckExistance = File.Exists(destinationFileName);
                        }
                        while (fileToCheckExistance == true);
                        
                        logger.DebugFormat("Neuer freier Dateiname gefunden '{0}'.", destinationFileName);
                    }

                    // With NoOverwrite, an existing target is left alone. DestinationFileName
                    // still reports that existing path.
                    if (fileToCheckExistance == true && e.Mode == FileCopyMode.NoOverwrite)
                    {
                        logger.DebugFormat("Die Datei existiert bereits in am Ziel und wird nicht ersetzt '{0}'.", destinationFileName);
                    }
                    else
                    {
                        string directory = Path.GetDirectoryName(destinationFileName);

                        // A missing target folder is created before copying.
                        if (!Directory.Exists(directory))
                        {
                            logger.DebugFormat("Das Verzeichnis '{0}' existiert nicht und wird erstellt...", destinationFileName);
                            Directory.CreateDirectory(directory);
                        }

                        // Overwrite is allowed here. In MakeAlternateFileName mode the name is
                        // already free, and in the other modes an existing file is replaced.
                        File.Copy(sourceFileName, destinationFileName, true);
                    }

                    e.DestinationFileName = destinationFileName;
                }
                catch (Exception ex)
                {
                    // Copy failures are only logged. The caller learns of them only because
                    // DestinationFileName stays unset.
                    logger.DebugFormatException(ex, "Datei konnte nicht kopiert werden von '{0}' nach .", sourceFileName, destinationFileName);
                }
            }
            else
            {
                logger.DebugFormat("Datei wurde nicht gefunden '{0}'.", sourceFileName);
            }
        }

        private void Adapter_SaveConfig(object sender, NetworkClientEventArgs e)
        {
            // Used when the adapter asks for settings to be saved outside a screen round trip.
            this.WriteLegacyPresentationConfigIfNeeded(e.SessionData);
        }

        private void Adapter_ArchiveRequest(object sender, ArchiveRequestEventArgs e)
        {
            try
            {
                // The archive request is passed on unchanged. Any exception turns into the warning
                // message below instead of ending the session.
                ResourceProvider.VB6SendArchiveRequest(e.ArchiveRequest);
            }
            catch (Exception ex)
            {
                logger.DebugException(ex, "Fehler bei der Archivabfrage ARC.");
                e.SessionData.Message = new ScreenMessage();
                e.SessionData.Message.Text = string.Format("Die Anwendung 'InfoStore for System i WindowsRetrieval' reagierte nicht auf die DDE Abfrage. Starten Sie das Programm und versuchen Sie die Abfrage erneut.");
                e.SessionData.Message.MessageType = MessageType.Warning;
                e.SessionData.Message.Buttons = MessageButtons.Back;
                this.View.RequestScreen(e.SessionData);
                e.SessionData.Message = null;
            }
        }

        /// <summary>
        /// Refreshes two icons for the newest screen on every call: one named after its program
        /// with ".ico", and "CustomIcon.ico". Both go through UpdateResource.
        /// </summary>
        private void ReadAdditionalScreenStructureInfo(SessionData sessionData)
        {
            if (sessionData.Screens.Count > 0)
            {
                ScreenStructure lastScreenStructure = sessionData.Screens.Last();
                ResourceIcon icon = ResourceIcon.GetResoure(lastScreenStructure.ProgramName + ".ico");
                ResourceProvider.UpdateResource(sessionData, icon);
                lastScreenStructure.Icon = icon;

                lastScreenStructure.CustomIcon = ResourceIcon.GetResoure("CustomIcon.ico");
                ResourceProvider.UpdateResource(sessionData, lastScreenStructure.CustomIcon);        
            }
        }

        /// <summary>
        /// Read settings from file system when server does not support this feature already.
        /// </summary>
        /// <param name="sessionData">Current Session data containing settings.</param>
        private void ReadLegacyPresentationConfigIfNeeded(SessionData sessionData)
        {
            // Settings come from local files only when the server lacks ConfigCloudStorage. With
            // that feature present, this method changes nothing.
            if (sessionData.IsFeatureSupported(ServerFeature.ConfigCloudStorage) == false)
            {
                // The session's presentation settings are read once. Uniform sizes and column
                // settings are then switched off for settings read this way.
                if(sessionData.ConfigClient.PresentationConfig == null)
                {
                    sessionData.ConfigClient.PresentationConfig = ResourceProvider.VB6ReadPresentationConfiguration(sessionData);
                    sessionData.ConfigClient.PresentationConfig.UseUniformSizes = false;
                    sessionData.ConfigClient.PresentationConfig.UseColumnSettings = false;
                }

                if (sessionData.Screens.Count > 0)
                {
                    ScreenStructure lastScreenStructure = sessionData.Screens.Last();

                    // Menu screens and ordinary masks have separate readers. Each screen's
                    // settings are read once and then kept on the screen.
                    if (lastScreenStructure is ScreenStructureMenu)
                    {
                        if (lastScreenStructure.MaskPresentationConfig == null)
                        {
                            lastScreenStructure.MaskPresentationConfig = ResourceProvider.VB6ReadMenuMaskPresentationConfig(sessionData);
                        }
                    }
                    else
                    {
                        if (lastScreenStructure.MaskPresentationConfig == null)
                        {
                            lastScreenStructure.MaskPresentationConfig = ResourceProvider.VB6ReadMaskPresentationConfig(sessionData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write settings to file system when server does not support this feature.
        /// </summary>
        /// <param name="sessionData">Current session data containing settings.</param>
        private void WriteLegacyPresentationConfigIfNeeded(SessionData sessionData)
        {
            // Mirrors the read above. The presentation settings and the newest screen's mask
            // settings are written back to local files when the server lacks ConfigCloudStorage.
            if (sessionData.IsFeatureSupported(ServerFeature.ConfigCloudStorage) == false)
            {
                ResourceProvider.VB6WritePresentationConfig(sessionData, sessionData.ConfigClient.PresentationConfig);

                if (sessionData.Screens.Count > 0)
                {
                    ScreenStructure lastScreenStructure = sessionData.Screens.Last();

                    if (lastScreenStructure is ScreenStructureMenu)
                    {
                        ScreenStructureMenu screenStructure = lastScreenStructure as ScreenStructureMenu;
                        // Menu screens are written with the menu writer and all other screens with
                        // the mask writer, to match how they were read.
                        ResourceProvider.VB6WriteMenuMaskPresentationConfig(sessionData, screenStructure.MaskPresentationConfig);
                    }
                    else
                    {
                        ResourceProvider.VB6WriteMaskPresentationConfig(sessionData, lastScreenStructure.MaskPresentationConfig);
                    }
                }
            }

            //UserIndividualSetting savafile did always exist, also for SignServer version.
            if (sessionData.ConfigClient.PresentationConfig.OSPConfig != null)
            {
                ResourceProvider.VB6WriteOSPConfig(sessionData);
            }
        }

        /// <summary>
        /// Applies policy lines to a screen at most once, guarded by PolicyApplied. Lines of the
        /// screen's own Policy list are all applied. Otherwise the session policy is scanned for a
        /// 'W' header naming this program and mask, and the lines after it are applied. A failing
        /// line is logged and skipped.
        /// </summary>
        private void CheckAndApplyPolicy(SessionData sessionData, ScreenStructure screenStructure)
        {
            // Apply policy to mark focus field, required fields and colors.
            if (screenStructure.Policy.Count > 0)
            {
                if (screenStructure.PolicyApplied == false)
                {
                    screenStructure.HasPolicy = true;
                    screenStructure.PolicyApplied = true;

                    for (int policyLineIdx = 0; policyLineIdx < screenStructure.Policy.Count; policyLineIdx++)
                    {
                        try
                        {
                            // Lines are padded to 128 characters so that the fixed-column
                            // Substring calls in ApplyPolicyLine do not run past the end of short
                            // lines.
                            string rec = screenStructure.Policy[policyLineIdx].PadRight(128, ' ');
                            this.ApplyPolicyLine(sessionData, screenStructure, rec);
                        }
                        catch (Exception ex)
                        {
                            logger.DebugFormatException(ex, "Fehler in Policyzeile '{0}'", screenStructure.Policy[policyLineIdx]);
                        }
                    }
                }
            }
            else
            {
                // The session policy is read from storage once and then kept in SessionData.Policy
                // for later screens.
                if (sessionData.Policy == null)
                {
                    sessionData.Policy = ResourceProvider.ReadPolicy(sessionData).ToList();
                }

                if (screenStructure.PolicyApplied == false)
                {
                    screenStructure.PolicyApplied = true;
                    screenStructure.HasPolicy = false;

                    for (int policyLineIdx = 0; policyLineIdx < sessionData.Policy.Count; policyLineIdx++)
                    {
                        string member = sessionData.Policy[policyLineIdx].PadRight(128, ' ');

                        try
                        {
                            // A 'W' header carries the program name in columns 2 to 11 and the
                            // mask name in columns 13 to 22, compared after trimming.
                            if (member[0] == 'W')
                            {
                                if (member.Substring(2, 10).Trim() == screenStructure.ProgramName && member.Substring(13, 10).Trim() == screenStructure.MaskName)
                                {
                                    // A matching header turns on application for the lines that
                                    // follow it.
                                    screenStructure.HasPolicy = true;
                                    continue;
                                }
                                else
                                {
                                    if (screenStructure.HasPolicy)
                                    {
                                        // The first non-matching header after a matching block
                                        // ends the scan, so only that block is applied.
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // Lines before any matching header are skipped.
                                if (screenStructure.HasPolicy)
                                {
                                    this.ApplyPolicyLine(sessionData, screenStructure, member);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The logged line number is 1-based.
                            logger.DebugFormatException(ex, "Fehler in Policy, Zeile {0}", policyLineIdx + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to apply policy to current mask.
        /// </summary>
        /// <param name="sessionData">Current sessiondata</param>
        /// <param name="screenStructure">Current screen structure (mask) to apply policy to.</param>
        /// <param name="rec">Current policy line to work on.</param>
        private void ApplyPolicyLine(SessionData sessionData, ScreenStructure screenStructure, string rec)
        {
            // The first character selects the kind of line. Field names are read from columns 2 to
            // 11 (trimmed), and a missing field throws PolicyException, which CheckAndApplyPolicy
            // logs.
            ScreenField sf = null;
            switch (rec[0])
            {
                case 'P':
                    sf = screenStructure.Elements.FindScreenField(x => x.Name == rec.Substring(2, 10).Trim());

                    if (sf != null)
                    {
                        sf.HasPolicy = true;

                        // Columns 13 and 14 hold a two-letter code. Codes not listed leave the
                        // flags unchanged, although description, default and range are still
                        // applied.
                        switch (rec.Substring(13, 2))
                        {
                            case "MM":
                                sf.MustModify = true;
                                break;
                            case "MV":
                                sf.MustVisit = true;
                                break;
                            case "NB":
                                sf.MustNotBlank = true;
                                break;
                            case "BL":
                                sf.MustBlank = true;
                                break;
                            case "ST":
                                sf.SelectText = true;
                                break;
                            case "PR":
                                // PR, HI and IV all set FunctionKeyx. HI also hides the field and
                                // IV makes it invisible.
                                sf.DisplayMode = FieldDisplayMode.FunctionKeyx;
                                break;
                            case "HI":
                                sf.DisplayMode = FieldDisplayMode.FunctionKeyx;
                                sf.Hidden = true;
                                break;
                            case "IV":
                                sf.DisplayMode = FieldDisplayMode.FunctionKeyx;
                                sf.Invisible = true;
                                break;
                            case "CP":
                                // CP moves the focus only to a field still in Normal mode. A field
                                // already switched by an earlier PR, HI or IV line keeps its focus
                                // unchanged.
                                if (sf.DisplayMode == FieldDisplayMode.Normal)
                                {
                                    screenStructure.PolicyFocus = sf;
                                }
                                break;
                        }

                        // Description uses columns 16 to 45, default 47 to 66, low range 68 to 87
                        // and high range 89 to 108. A blank column keeps the field's current
                        // value.
                        if (rec.Substring(16, 30).Trim() != "")
                        {
                            sf.Description = rec.Substring(16, 30).Trim();
                        }

                        if (rec.Substring(47, 20).Trim() != "")
                        {
                            sf.DefaultValue = rec.Substring(47, 20).Trim();
                        }

                        if (rec.Substring(68, 20).Trim() != "")
                        {
                            sf.RangeLow = rec.Substring(68, 20).Trim();
                        }

                        if (rec.Substring(89, 20).Trim() != "")
                        {
                            sf.RangeHigh = rec.Substring(89, 20).Trim();
                        }
                    }
                    else
                    {
                        throw new PolicyException("Das in Policy definierte Feld wurde nicht gefunden.");
                    }
                    break;

                case 'I':
                    sf = screenStructure.Elements.FindScreenField(x => x.Name == rec.Substring(2, 10).Trim());

                    if (sf != null)
                    {
                        // Everything from column 13 on becomes the info text. "<BR>", in any case,
                        // turns into a line break.
                        sf.InfoBox = Regex.Replace(rec.Substring(13).Trim(), "<BR>", Environment.NewLine, RegexOptions.IgnoreCase);
                    }
                    else
                    {
                        throw new PolicyException("Das in Policy definierte Feld wurde nicht gefunden.");
                    }
                    break;

                case 'K':
                    throw new PolicyException("Die Policy für Kalenderdefinitionen wird nicht unterstützt.");

                case 'C':
                    sf = screenStructure.Elements.FindScreenField(x => x.Name == rec.Substring(2, 10).Trim());

                    if (sf != null)
                    {
                        // All three colors are reset first. Hex values in columns 13, 20 and 27
                        // then set field, text and title color; "FF0000" is read as "#FF0000", and
                        // blank columns stay null.
                        sf.ColorField = null;
                        sf.ColorText = null;
                        sf.ColorTitle = null;

                        if (rec.Substring(13, 6).Trim() != "")
                        {
                            sf.ColorField = ColorTranslator.FromHtml("#" + rec.Substring(13, 6));
                        }

                        if (rec.Substring(20, 6).Trim() != "")
                        {
                            sf.ColorText = ColorTranslator.FromHtml("#" + rec.Substring(20, 6));
                        }

                        if (rec.Substring(27, 6).Trim() != "")
                        {
                            sf.ColorTitle = ColorTranslator.FromHtml("#" + rec.Substring(27, 6));
                        }
                    }
                    else
                    {
                        throw new PolicyException("Das in Policy definierte Feld wurde nicht gefunden. {0}");
                    }
                    break;

                case 'F':
                    sf = screenStructure.Elements.FindScreenField(x => x.Name == rec.Substring(2, 10).Trim());

                    if (sf != null)
                    {
                        // Columns 13 to 16 name a function of the field, which is moved to the
                        // front of the field's elements.
                        ScreenFunction function = sf.Elements.FindScreenElement(x => x is ScreenFunction && x.Name == rec.Substring(13, 4)) as ScreenFunction;

                        if (function != null)
                        {
                            sf.Elements.Remove(function);
                            sf.Elements.Insert(0, function);
                        }
                        else
                        {
                            throw new PolicyException(string.Format("Die in Policy definierte Funktion {0} zu Feld {1} wurde nicht gefunden.", rec.Substring(13, 4), sf.Name));
                        }
                    }
                    else
                    {
                        throw new PolicyException(string.Format("Das in Policy definierte Feld wurde nicht gefunden. {0}", rec.Substring(2, 10)));
                    }
                    break;

                case 'B':
                    // Columns 2 to 7 hold a 1-based column number and columns 9 to 14 a color. For
                    // example, "000003" addresses Columns[2].
                    int columnNumber = Convert.ToInt32(rec.Substring(2, 6), NumberFormatInfo.InvariantInfo);

                    ScreenContainer co = screenStructure.Elements.FindScreenElement(x => x is ScreenContainer) as ScreenContainer;

                    if (co != null)
                    {
                        if (co.Columns.Count > columnNumber - 1)
                        {
                            string color = rec.Substring(9, 6).Trim();

                            // R, G, B, Y and A map to fixed RGB values, and any other single
                            // letter leaves the column unchanged. Longer values are parsed as hex.
                            if (color.Length == 1)
                            {
                                switch (color)
                                {
                                    case "R":
                                        co.Columns[columnNumber - 1].AlternativeColor = Color.FromArgb(255, 224, 224);
                                        break;
                                    case "G":
                                        co.Columns[columnNumber - 1].AlternativeColor = Color.FromArgb(224, 255, 224);
                                        break;
                                    case "B":
                                        co.Columns[columnNumber - 1].AlternativeColor = Color.FromArgb(224, 224, 255);
                                        break;
                                    case "Y":
                                        co.Columns[columnNumber - 1].AlternativeColor = Color.FromArgb(255, 255, 208);
                                        break;
                                    case "A":
                                        co.Columns[columnNumber - 1].AlternativeColor = Color.FromArgb(240, 240, 240);
                                        break;
                                }
                            }
                            else
                            {
                                co.Columns[columnNumber - 1].AlternativeColor = ColorTranslator.FromHtml("#" + color);
                            }
                        }
                        else
                        {
                            throw new PolicyException(string.Format("Die in Policy definierte Spalte {0} wurde nicht gefunden.", columnNumber));
                        }
                    }
                    else
                    {
                        throw new PolicyException("Diese Bildschirm enthält keinen Container");
                    }
                    break;

                case 'E':
                    // Columns 2 to 31 hold the caption and everything from column 33 on holds the
                    // command line.
                    var policyExternalAppFunction = new ScreenFunctionExternalApp();
                    policyExternalAppFunction.Text = rec.Substring(2, 30).Trim();
                    policyExternalAppFunction.CommandLine = rec.Substring(33).Trim();

                    // "%mnemonic=S-F5%" sets Shift and shortcut "F5" and is removed from the
                    // command line. Without "S-", the value becomes the shortcut as is.
                    if (policyExternalAppFunction.CommandLine.Contains("%mnemonic="))
                    {
                        int s = policyExternalAppFunction.CommandLine.IndexOf("%mnemonic=");
                        int e = policyExternalAppFunction.CommandLine.IndexOf("%", s + 1);
                        string replacement = policyExternalAppFunction.CommandLine.Substring(s, e - s);
                        int ix = replacement.IndexOf("=");
                        string shortcut = replacement.Substring(ix + 1);

                        if (shortcut.StartsWith("S-"))
                        {
                            policyExternalAppFunction.Shift = true;
                            shortcut = shortcut.Substring(2);
                        }

                        policyExternalAppFunction.Shortcut = shortcut;
                        policyExternalAppFunction.CommandLine = policyExternalAppFunction.CommandLine.Replace(replacement + "%", "");
                    }

                    // With %top%, the function is added to the screen itself. Otherwise it becomes
                    // a popup entry of the screen's container.
                    if (policyExternalAppFunction.CommandLine.Contains("%top%"))
                    {
                        policyExternalAppFunction.CommandLine = policyExternalAppFunction.CommandLine.Replace("%top%", "");

                        // Add policy commands to screen screen structure
                        screenStructure.Elements.Add(policyExternalAppFunction);
                    }
                    else
                    {
                        // Add policy commands to screen at last screen element (container)
                        var container = screenStructure.Elements.FindScreenElement(x => x is ScreenContainer) as ScreenContainer;

                        if (container != null)
                        {
                            policyExternalAppFunction.IsPopup = true;
                            container.Elements.Add(policyExternalAppFunction);
                        }
                        else
                        {
                            throw new PolicyException("Diese Bildschirm enthält keinen Container. {0}");
                        }
                    }

                    break;

                case 'S':
                    throw new PolicyException("Die Policy für Spaltenumsortierungen wird nicht mehr unterstützt.");

                case 'A':
                    // The line is split on ';'. For "A Name;x;PGM;P1;U", the name is "Name", the
                    // command is "PGM-P1" and the icon is "PGM.ico". Because of the 128-character
                    // padding, the last field keeps trailing spaces.
                    string[] policyLine = rec.Split(';');

                    if (policyLine.Length >= 4)
                    {
                        var aufgabeGruppe = new ScreenAufgabengruppenItem();
                        aufgabeGruppe.Name = policyLine[0].Substring(2);
                        aufgabeGruppe.Befehl = policyLine[2] + "-" + policyLine[3];

                        if (policyLine.Length >= 5)
                        {
                            aufgabeGruppe.Ubidx = policyLine[4];
                        }

                        aufgabeGruppe.Icon = ResourceIcon.GetResoure(policyLine[2] + ".ico");
                        ResourceProvider.UpdateResource(sessionData, aufgabeGruppe.Icon);

                        screenStructure.Elements.Add(aufgabeGruppe);
                    }
                    else
                    {
                        throw new PolicyException("Die in Policy definierte Aufgabengruppe ist ungültig.");
                    }
                    break;

                // D, G, H and J lines, and any letter not listed here, leave the screen unchanged.
                // K and S lines throw and are logged as errors.
                case 'D':
                    // Diese Policy wird nur im 5250 und VB6 Client verwendet um den Fensterhintergrund zu ändern.
                    break;

                case 'G':
                    // Diese Policy für Gültigkeitsbereiche wird nicht ausgewertet.
                    break;

                case 'H':
                    // Diese Policy für Gültigkeitsüberprüfungen wird nicht ausgewertet.
                    break;

                case 'J':
                    // Diese Policy für Datumsberechnungen wird nicht ausgewertet
                    break;
            }
        }
    }
}
