/*
 * Keeps the client's local state in two trees. Persistent files sit under the roaming application
 * data folder: the saved logon, per-process session registrations and presentation settings per
 * server and library. A session cache sits under the temp folder: downloaded resources and menus,
 * policy, the invalid-character mask, and work and multimedia folders. Both trees name their
 * server folder with ServerFolderName, and names from the server pass through CleanUpFileName
 * before they reach the disk. XML files go through ReadXml and WriteXml; the remaining methods
 * start shell commands, call the native import library and send archive requests over DDE.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Resources
{
    /// <summary>
    /// The client's local resources: command line, saved logons, the session cache, settings files, commands and the native importer.
    /// </summary>
    public static class ResourceProvider
    {
        /// <summary>
        /// ParseCommandLine takes this many trailing characters of the parameters as ExtendedIndex
        /// once the parameters reach 3 + 28 characters: start type, list function and '0', then the
        /// index.
        /// </summary>
        private const int C_FIX_INDEX_LENGTH = 28;

        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(typeof(ResourceProvider));

        /// <summary>
        /// Roaming %APPDATA%\ELVAZO; the saved logon, registrations and presentation settings live
        /// here, apart from the temp session cache.
        /// </summary>
        private static string AppDataDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ELVAZO");
            }
        }

        /// <summary>
        /// One XML file per running client, named by its process id; RegisterInstance writes it,
        /// and AssembleLoginInformation reads it and deletes entries of ended processes.
        /// </summary>
        private static string RegistrationDir
        {
            get
            {
                return Path.Combine(AppDataDir, "Sessions");
            }
        }

        #region Command line and logon
        /// <summary>
        /// Reads the options /config:NAME (a saved configuration or library@server[:port]) and /prompt, and the
        /// program call PGM-[start type][list function]0[fix index] that StartProgramParm builds.
        /// </summary>
        public static SessionData ParseCommandLine(string commandLine)
        {
            SessionData sessionData = new SessionData();
            string call = commandLine ?? string.Empty;

            // The option may stand at the start or after a blank, and the match includes that
            // blank, so removing it leaves the rest of the call intact. Example: 'ABC-1050
            // /config:LIB@host' gives LoginConfig 'LIB@host' and call 'ABC-1050'.
            Match config = Regex.Match(call, @"(^|\s)/config:(\S+)", RegexOptions.IgnoreCase);

            if (config.Success)
            {
                sessionData.LoginConfig = config.Groups[2].Value;
                call = call.Remove(config.Index, config.Length);
            }

            // The lookahead needs a blank or the end after the word, so '/prompted' is not taken
            // as the option.
            Match prompt = Regex.Match(call, @"(^|\s)/prompt(?=\s|$)", RegexOptions.IgnoreCase);

            if (prompt.Success)
            {
                sessionData.LoginAlwaysPrompt = true;
                call = call.Remove(prompt.Index, prompt.Length);
            }

            call = call.TrimStart();
            int separator = call.IndexOf('-');

            // A program name must stand before the first '-'; a call starting with '-' goes whole
            // to the plain-name branch.
            if (separator > 0)
            {
                sessionData.LoginProgram = call.Substring(0, separator);
                string parameters = call.Substring(separator + 1);

                // Only parameters of at least 31 characters carry the fixed index. Example:
                // 'ABC-150' followed by 28 index characters gives ExtendedIndex = those 28 and
                // parameters '150'.
                if (parameters.Length > 3 + C_FIX_INDEX_LENGTH - 1)
                {
                    sessionData.ExtendedIndex = parameters.Substring(parameters.Length - C_FIX_INDEX_LENGTH);
                    parameters = parameters.Substring(0, parameters.Length - C_FIX_INDEX_LENGTH);
                }

                // The first character is the start type, the characters up to but not including
                // the last are the list function, and the last one (the '0') is dropped. Example:
                // '1050' gives StartType 1 and ListFunction 5 from '05'. Fewer than two characters
                // make Substring throw, and non-digits make the conversions throw.
                sessionData.StartType = (ProgramStartType)Convert.ToInt16(parameters.Substring(0, 1));
                sessionData.ListFunction = Convert.ToByte(parameters.Substring(1, parameters.Length - 2));
            }
            else if (call.Trim().Length > 0)
            {
                // A call without '-' is only a program name; StartType and ListFunction keep their
                // defaults.
                sessionData.LoginProgram = call.Trim();
            }

            return sessionData;
        }

        /// <summary>
        /// The licence key installed with the client; the server alone judges it.
        /// </summary>
        public static string GetLicenseKey()
        {
            return ConfigurationManager.AppSettings["LicenseKey"];
        }

        /// <summary>
        /// Loads the saved logon, or a new one, and fills ActiveSessions from the registrations of
        /// other running clients, deleting those whose process has ended.
        /// </summary>
        public static LoginInformation AssembleLoginInformation()
        {
            LoginInformation loginInformation = ReadXml<LoginInformation>(Path.Combine(AppDataDir, "LoginInformation.xml")) ?? new LoginInformation();
            // Replaces any list read from the XML file, so sessions stored there are not kept.
            loginInformation.ActiveSessions = new List<SessionInfo>();
            int ownProcessId = Process.GetCurrentProcess().Id;

            if (Directory.Exists(RegistrationDir))
            {
                foreach (string file in Directory.GetFiles(RegistrationDir, "*.xml"))
                {
                    // The file name must be the process id that OwnRegistration wrote; a name that
                    // is no number makes Convert.ToInt32 throw.
                    int processId = Convert.ToInt32(Path.GetFileNameWithoutExtension(file));

                    // The client's own registration is not listed as another session.
                    if (processId == ownProcessId)
                    {
                        continue;
                    }

                    try
                    {
                        // GetProcessById throws ArgumentException when no process has that id,
                        // which sends the registration to the delete below; a running process adds
                        // its SessionInfo.
                        Process.GetProcessById(processId);
                        loginInformation.ActiveSessions.Add(ReadXml<SessionInfo>(file));
                    }
                    catch (ArgumentException)
                    {
                        logger.DebugFormat("Die Registrierung des beendeten Prozesses {0} wird gelöscht.", processId);
                        File.Delete(file);
                    }
                }
            }

            return loginInformation;
        }

        public static void SaveLoginInformation(LoginInformation loginInformation)
        {
            WriteXml(Path.Combine(AppDataDir, "LoginInformation.xml"), loginInformation);
        }

        /// <summary>
        /// Registers the session of this client under its process id, so that a client started later can take it.
        /// </summary>
        public static void RegisterInstance(SessionData sessionData)
        {
            // Copies the configuration, logon, token, single sign-on flag and server features;
            // other clients read them back as SessionInfo in AssembleLoginInformation.
            SessionInfo sessionInfo = new SessionInfo()
            {
                ConfigClient = sessionData.ConfigClient,
                LoginUserId = sessionData.LoginUserId,
                LoginPassword = sessionData.LoginPassword,
                SessionToken = sessionData.SessionToken,
                LoginSingleSignOn = sessionData.LoginSingleSignOn,
                ServerFeatures = sessionData.ServerFeatures
            };

            WriteXml(OwnRegistration, sessionInfo);
        }

        public static void ClearRememberedLogin(SessionData sessionData)
        {
            // Removing this file takes the session out of the lists that AssembleLoginInformation
            // builds in other clients.
            File.Delete(OwnRegistration);
        }

        /// <summary>
        /// The same name AssembleLoginInformation compares with its own process id to skip itself.
        /// </summary>
        private static string OwnRegistration
        {
            get
            {
                return Path.Combine(RegistrationDir, Process.GetCurrentProcess().Id + ".xml");
            }
        }
        #endregion

        #region Session cache
        /// <summary>
        /// Cache root %TEMP%\ELVAZO\SERVER_LIBRARY, shared by clients of the same server and
        /// library. Example: server 'host' and library 'LIB' give %TEMP%\ELVAZO\host_LIB.
        /// </summary>
        public static string GetSessionTempDir(SessionData sessionData)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("temp"), "ELVAZO", ServerFolderName(sessionData));
        }

        /// <summary>
        /// Makes a relative path of a name: no leading or doubled separators, no characters that a file name can't hold.
        /// </summary>
        public static string CleanUpFileName(string name)
        {
            // Example: '/icons//a:b.png' splits into '', 'icons', '', 'a:b.png'; ':' is dropped
            // and empty parts go, giving 'icons\ab.png' on Windows. Without a leading separator
            // Path.Combine keeps the base folder, since it returns a rooted second path unchanged.
            // A null name makes Split throw.
            char[] invalid = Path.GetInvalidFileNameChars();
            IEnumerable<string> parts = name.Split('/', '\\')
                .Select(x => new string(x.Where(c => !invalid.Contains(c)).ToArray()))
                .Where(x => x.Length > 0);

            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        /// <summary>
        /// Creates the folders and truncates any earlier file; the caller owns the stream and must
        /// dispose it. The path is the one UpdateResource checks, so a file saved here counts as
        /// cached.
        /// </summary>
        public static Stream SaveStreamToCache(SessionData sessionData, string name)
        {
            string file = CachePath(sessionData, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return new FileStream(file, FileMode.Create);
        }

        /// <summary>
        /// The one cache path of a name: the session dir plus the cleaned up name.
        /// </summary>
        private static string CachePath(SessionData sessionData, string name)
        {
            return Path.Combine(GetSessionTempDir(sessionData), CleanUpFileName(name));
        }

        public static string GetTempFile()
        {
            // Path.GetTempFileName creates an empty file in the user's temp folder and returns its
            // path.
            return Path.GetTempFileName();
        }

        public static string CreateTempWorkingDir(SessionData sessionData, DateTime date)
        {
            // Makes WORK\TIMESTAMP to the millisecond in the session cache; CreateDirectory also
            // succeeds on an existing folder, so two calls with the same timestamp get the same
            // folder.
            return Directory.CreateDirectory(Path.Combine(GetSessionTempDir(sessionData), "WORK", date.ToString("yyyyMMddHHmmssfff"))).FullName;
        }

        public static Stream LoadLocalFileStream(string fileName)
        {
            // Reads the whole file at once, so the file is not held open while the stream is in
            // use.
            return new MemoryStream(File.ReadAllBytes(fileName));
        }

        public static void SaveInvalidCharSetMask(SessionData sessionData, bool[] mask)
        {
            WriteXml(Path.Combine(GetSessionTempDir(sessionData), "InvalidCharSet.xml"), mask);
        }

        public static bool[] LoadInvalidCharSetMask(SessionData sessionData)
        {
            bool[] mask = ReadXml<bool[]>(Path.Combine(GetSessionTempDir(sessionData), "InvalidCharSet.xml"));

            // ReadXml gives null for a missing file; the exception reports that case to callers
            // instead of returning null.
            if (mask == null)
            {
                throw new NotInCacheException("Die Liste der ungültigen Zeichen ist nicht im Cache.");
            }

            return mask;
        }

        public static void WritePolicy(SessionData sessionData, string[] policy)
        {
            // File.WriteAllLines creates no folders, so the folder is made first.
            Directory.CreateDirectory(GetSessionTempDir(sessionData));
            // Encoding.UTF8 writes a byte order mark, and ReadPolicy reads the file back with the
            // same encoding.
            File.WriteAllLines(Path.Combine(GetSessionTempDir(sessionData), "Policy.txt"), policy, Encoding.UTF8);
        }

        public static string[] ReadPolicy(SessionData sessionData)
        {
            string file = Path.Combine(GetSessionTempDir(sessionData), "Policy.txt");
            // A missing file means no policy: an empty array, not an exception.
            return File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8) : new string[0];
        }
        #endregion

        #region Presentation settings
        /// <summary>
        /// Presentation settings live under %APPDATA%\ELVAZO\SERVER_LIBRARY, apart from the temp
        /// cache, and a missing file yields a new object with defaults.
        /// </summary>
        public static ConfigPresentation VB6ReadPresentationConfiguration(SessionData sessionData)
        {
            return ReadXml<ConfigPresentation>(ConfigFile(sessionData, "Presentation.xml")) ?? new ConfigPresentation();
        }

        public static void VB6WritePresentationConfig(SessionData sessionData, ConfigPresentation config)
        {
            WriteXml(ConfigFile(sessionData, "Presentation.xml"), config);
        }

        public static ConfigPresentationMask VB6ReadMaskPresentationConfig(SessionData sessionData)
        {
            return ReadXml<ConfigPresentationMask>(MaskConfigFile(sessionData)) ?? new ConfigPresentationMask();
        }

        public static void VB6WriteMaskPresentationConfig(SessionData sessionData, ConfigPresentationMask config)
        {
            WriteXml(MaskConfigFile(sessionData), config);
        }

        public static ConfigPresentationMask VB6ReadMenuMaskPresentationConfig(SessionData sessionData)
        {
            return ReadXml<ConfigPresentationMask>(ConfigFile(sessionData, "Menu.xml")) ?? new ConfigPresentationMask();
        }

        public static void VB6WriteMenuMaskPresentationConfig(SessionData sessionData, ConfigPresentationMask config)
        {
            WriteXml(ConfigFile(sessionData, "Menu.xml"), config);
        }

        /// <summary>
        /// File.WriteAllText needs the folder to exist; for the XML files WriteXml creates it.
        /// </summary>
        public static void VB6WriteOSPConfig(SessionData sessionData)
        {
            string file = ConfigFile(sessionData, "OSP.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, sessionData.ConfigClient.PresentationConfig.OSPConfig);
        }

        private static string ConfigFile(SessionData sessionData, string name)
        {
            return Path.Combine(AppDataDir, ServerFolderName(sessionData), name);
        }

        private static string MaskConfigFile(SessionData sessionData)
        {
            // Last throws when Screens is empty. Example: program 'P1' and mask 'M/2' give
            // 'Mask_P1_M/2.xml', which FolderName turns into 'Mask_P1_M_2.xml'.
            ScreenStructure screen = sessionData.Screens.Last();
            return ConfigFile(sessionData, FolderName("Mask_" + screen.ProgramName + "_" + screen.MaskName + ".xml"));
        }

        private static string ServerFolderName(SessionData sessionData)
        {
            // Server address and library joined by '_' and flattened to one folder name; the temp
            // cache and the settings folder both use it.
            return FolderName(sessionData.ConfigClient.ServerAddress + "_" + sessionData.ConfigClient.Library);
        }

        /// <summary>
        /// A name cleaned up to one folder or file name: separators become '_'.
        /// </summary>
        private static string FolderName(string name)
        {
            // Example: 'a/b//c' becomes 'a\b\c' in CleanUpFileName and then 'a_b_c', so doubled
            // separators leave a single '_'.
            return CleanUpFileName(name).Replace(Path.DirectorySeparatorChar, '_');
        }
        #endregion

        #region Commands and multimedia files
        /// <summary>
        /// START file opens the file with the shell, PRINT file prints it, anything else runs as program and arguments.
        /// </summary>
        public static void ExecuteCommand(SessionData sessionData, string command)
        {
            logger.ClientFormat("Befehl wird ausgeführt: {0}", command);
            // Example: 'print "C:\docs\a b.pdf"' hands C:\docs\a b.pdf to the shell with the verb
            // print, and 'START x.pdf' opens x.pdf with its associated program. The keyword
            // ignores case, and outer quotes are trimmed from the file.
            Match match = Regex.Match(command.Trim(), "^(START|PRINT)\\s+(.+)$", RegexOptions.IgnoreCase);

            if (match.Success)
            {
                ProcessStartInfo info = new ProcessStartInfo(match.Groups[2].Value.Trim().Trim('"'));
                info.UseShellExecute = true;

                if (match.Groups[1].Value.ToUpperInvariant() == "PRINT")
                {
                    info.Verb = "print";
                }

                Process.Start(info);
            }
            else
            {
                // The first token, or a double-quoted part, is the program and the rest its
                // arguments: '"C:\My Tools\x.exe" -a -b' runs C:\My Tools\x.exe with '-a -b',
                // started directly without the shell's file associations. An empty command leaves
                // no file name, and Process.Start throws.
                Match program = Regex.Match(command.Trim(), "^(\"[^\"]*\"|\\S+)\\s*(.*)$");
                Process.Start(new ProcessStartInfo(program.Groups[1].Value.Trim('"'), program.Groups[2].Value) { UseShellExecute = false });
            }
        }

        public static string ReplaceVariables(SessionData sessionData, string value)
        {
            // Replaces each %NAME% with its environment variable; unknown names stay as written.
            // Example: '%TEMP%\a.txt' becomes the temp folder path plus \a.txt.
            return Environment.ExpandEnvironmentVariables(value);
        }

        /// <summary>
        /// Puts a link to the file (an internet shortcut) into the session's multimedia folder.
        /// </summary>
        public static void CreateMultimediaShellLink(SessionData sessionData, string fileName)
        {
            Directory.CreateDirectory(MultimediaDir(sessionData));
            string link = Path.Combine(MultimediaDir(sessionData), Path.GetFileName(fileName) + ".url");
            File.WriteAllText(link, "[InternetShortcut]\r\nURL=" + new Uri(Path.GetFullPath(fileName)).AbsoluteUri + "\r\n");
        }

        public static void ClearMultimediaFolder(SessionData sessionData)
        {
            // Deletes only files directly in the folder; subfolders and the folder itself stay.
            if (Directory.Exists(MultimediaDir(sessionData)))
            {
                foreach (string file in Directory.GetFiles(MultimediaDir(sessionData)))
                {
                    File.Delete(file);
                }
            }
        }

        private static string MultimediaDir(SessionData sessionData)
        {
            return Path.Combine(GetSessionTempDir(sessionData), "Multimedia");
        }
        #endregion

        #region Internal web server
        /// <summary>
        /// The base address of the host's internal web server, from the setting WebServerUrl ({0} server address, {1} library).
        /// </summary>
        public static string GetWebServerUrl(ConfigClient config)
        {
            // The setting must end with '/', because callers append 'resources/' and 'menu/'
            // directly and AutodiscoverProvider resolves 'autodiscover.xml' against it.
            return string.Format(ConfigurationManager.AppSettings["WebServerUrl"], config.ServerAddress, config.Library);
        }

        /// <summary>
        /// Brings an icon or image that the server names into the session cache, when it is not cached yet.
        /// </summary>
        public static void UpdateResource(SessionData sessionData, Resource resource)
        {
            // Icons and images created without a directory get their path here, the same path
            // SaveStreamToCache writes to.
            if (resource.FullPath == null)
            {
                resource.FullPath = CachePath(sessionData, resource.Name);
            }

            resource.LoadInfo();

            // A file already in the cache is used as it stands, whatever its age; only a missing
            // one is downloaded.
            if (!resource.Exists)
            {
                // Example: name '/img\logo.png' becomes 'img/logo.png', so the address is
                // WEBSERVER + 'resources/img/logo.png'.
                string url = GetWebServerUrl(sessionData.ConfigClient) + "resources/" + CleanUpFileName(resource.Name).Replace('\\', '/');

                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(resource.FullPath));

                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, resource.FullPath);
                    }

                    // Read again so Exists, Length and Timestamp describe the downloaded file.
                    resource.LoadInfo();
                }
                catch (Exception ex)
                {
                    logger.DebugFormatException(ex, "Die Ressource {0} kann nicht geladen werden.", url);
                    // Deleting a partial download keeps a later call from taking it as cached; the
                    // failure is reported as LoadError instead of an exception.
                    File.Delete(resource.FullPath);
                    resource.Status = AsyncResourceStatus.LoadError;
                    return;
                }
            }

            resource.Status = AsyncResourceStatus.Success;
        }

        public static string GetMenufileUrl(SessionData sessionData)
        {
            // Example: user id ' abc ' gives WEBSERVER + 'menu/ABC.xml'.
            return GetWebServerUrl(sessionData.ConfigClient) + "menu/" + sessionData.LoginUserId.Trim().ToUpperInvariant() + ".xml";
        }

        /// <summary>
        /// Loads the menu file into the session cache and gives its local path.
        /// </summary>
        public static string GetMenuFile(SessionData sessionData, string menufileUrl)
        {
            // The local name is the last segment of the address, placed in the Menu folder of the
            // session cache; each call downloads again and overwrites it, and download errors
            // reach the caller.
            string file = Path.Combine(GetSessionTempDir(sessionData), "Menu", Path.GetFileName(new Uri(menufileUrl).LocalPath));
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            using (WebClient client = new WebClient())
            {
                client.DownloadFile(menufileUrl, file);
            }

            return file;
        }
        #endregion

        #region Native importer and archive
        [DllImport("ELVAZO4VCSHARP.DLL", CharSet = CharSet.Ansi)]
        private static extern int ElvazoImport(string command, StringBuilder message, int messageSize);

        /// <summary>
        /// Runs a command of the native legacy import library ELVAZO4VCSHARP.DLL.
        /// </summary>
        public static void CallElvazoImport(string command)
        {
            // The native call writes its message into this buffer and is told its capacity of 1024
            // characters.
            StringBuilder message = new StringBuilder(1024);
            int result;

            // Failures to load the library or its entry point become NotSupportedException, which
            // keeps the original as inner exception.
            try
            {
                result = ElvazoImport(command, message, message.Capacity);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                throw new NotSupportedException("Die Importbibliothek ELVAZO4VCSHARP.DLL kann nicht geladen werden. " + ex.Message, ex);
            }

            // Any result other than 0 becomes NetworkClientException with the message the library
            // wrote.
            if (result != 0)
            {
                throw new NetworkClientException(message.ToString());
            }
        }

        private const int APPCMD_CLIENTONLY = 0x10;
        private const int CP_WINANSI = 1004;
        private const int XTYP_EXECUTE = 0x4050;
        private const int C_DDE_TIMEOUT = 5000;

        /// <summary>
        /// Signature of the DDEML callback; the client only sends, so the callback below answers
        /// every call with zero.
        /// </summary>
        private delegate IntPtr DdeCallback(int type, int format, IntPtr conversation, IntPtr topic, IntPtr item, IntPtr data, IntPtr data1, IntPtr data2);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int DdeInitialize(ref int instance, DdeCallback callback, int command, int reserved);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr DdeCreateStringHandle(int instance, string text, int codePage);

        [DllImport("user32.dll")]
        private static extern IntPtr DdeConnect(int instance, IntPtr service, IntPtr topic, IntPtr context);

        [DllImport("user32.dll")]
        private static extern IntPtr DdeClientTransaction(byte[] data, int length, IntPtr conversation, IntPtr item, int format, int type, int timeout, IntPtr result);

        [DllImport("user32.dll")]
        private static extern bool DdeDisconnect(IntPtr conversation);

        [DllImport("user32.dll")]
        private static extern bool DdeUninitialize(int instance);

        /// <summary>
        /// Sends the archive request to the archive retrieval program by DDE (service and topic from the settings).
        /// </summary>
        public static void VB6SendArchiveRequest(string request)
        {
            int instance = 0;
            // The delegate must stay reachable while DDEML may call it, hence GC.KeepAlive in the
            // finally block.
            DdeCallback callback = (type, format, conversation, topic, item, data, data1, data2) => IntPtr.Zero;

            // APPCMD_CLIENTONLY registers an instance that acts only as a client; a non-zero
            // return is an error code.
            if (DdeInitialize(ref instance, callback, APPCMD_CLIENTONLY, 0) != 0)
            {
                throw new NetworkClientException("DDE kann nicht initialisiert werden.");
            }

            try
            {
                // Service and topic come from the settings ArchiveDdeService and ArchiveDdeTopic;
                // DdeConnect returns zero when no server answers for them.
                IntPtr service = DdeCreateStringHandle(instance, ConfigurationManager.AppSettings["ArchiveDdeService"], CP_WINANSI);
                IntPtr topic = DdeCreateStringHandle(instance, ConfigurationManager.AppSettings["ArchiveDdeTopic"], CP_WINANSI);
                IntPtr conversation = DdeConnect(instance, service, topic, IntPtr.Zero);

                if (conversation == IntPtr.Zero)
                {
                    throw new NetworkClientException("Das Archivprogramm antwortet nicht auf DDE.");
                }

                // The request is sent as an execute transaction in the system ANSI code page,
                // closed with a NUL, waiting up to C_DDE_TIMEOUT milliseconds; a zero result means
                // it was refused or timed out.
                byte[] data = Encoding.Default.GetBytes(request + "\0");
                IntPtr sent = DdeClientTransaction(data, data.Length, conversation, IntPtr.Zero, 0, XTYP_EXECUTE, C_DDE_TIMEOUT, IntPtr.Zero);
                // Disconnecting before the check closes the conversation on both outcomes.
                DdeDisconnect(conversation);

                if (sent == IntPtr.Zero)
                {
                    throw new NetworkClientException("Die Archivabfrage wurde nicht angenommen.");
                }
            }
            finally
            {
                // Runs after every path, the exceptions above included, so the DDE instance is
                // released.
                DdeUninitialize(instance);
                GC.KeepAlive(callback);
            }
        }
        #endregion

        /// <summary>
        /// Gives null for a missing file, which callers turn into defaults or NotInCacheException;
        /// malformed XML makes Deserialize throw InvalidOperationException.
        /// </summary>
        private static T ReadXml<T>(string file) where T : class
        {
            if (!File.Exists(file))
            {
                return null;
            }

            using (FileStream stream = File.OpenRead(file))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Creates the folder first and truncates any existing file, so a shorter value leaves no
        /// old content behind.
        /// </summary>
        private static void WriteXml<T>(string file, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            using (FileStream stream = new FileStream(file, FileMode.Create))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
