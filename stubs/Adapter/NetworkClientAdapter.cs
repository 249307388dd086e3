// STAND-IN for the real adapter, which talks to the ELVAZO.IS terminal server on System i (port 310).
// That server can't be had here: this class plays a session script, a text file standing for what the
// server sends, line by line (README, "Stand-ins"), and writes each action the client answers to standard output.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Adapter
{
    public class NetworkClientAdapter : INetworkClientAdapter
    {
        public event EventHandler<InvalidCharSetEventArgs> InvalidCharSetEvent;
        public event EventHandler<ContainerSizeRequestedEventArgs> ContainerSizeRequestedEvent;
        public event EventHandler<ExtendedIndexRequestedEventArgs> ExtendedIndexRequestedEvent;
        public event EventHandler<RequestScreenEventArgs> RequestScreenEvent;
        public event EventHandler<NetworkClientEventArgs> ShowStatusEvent;
        public event EventHandler<NetworkClientEventArgs> LoggedOn;
        public event EventHandler<NetworkClientEventArgs> ExecuteCommand;
        public event EventHandler<NetworkClientEventArgs> ClearRememberedLogin;
        public event EventHandler<NetworkClientEventArgs> PolicyReceived;
        public event EventHandler<ReplaceVarsEventArgs> ReplaceVars;
        public event EventHandler<NetworkClientEventArgs> FileDownloadStarted;
        public event EventHandler<NetworkClientEventArgs> FileDownloadRecordReceived;
        public event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;
        public event EventHandler<CreateShellLinkEventArgs> CreateShellLink;
        public event EventHandler<BinaryFileLoadedEventArgs> BinaryFileLoaded;
        public event EventHandler<BinaryFileRequestedEventArgs> BinaryFileRequested;
        public event EventHandler<FileCopyRequestedEventArgs> FileCopyRequestedEvent;
        public event EventHandler<NetworkClientEventArgs> SaveConfig;
        public event EventHandler<ArchiveRequestEventArgs> ArchiveRequest;
        public event EventHandler<ClearFolderEventArgs> ClearFolder;

        /// <summary>
        /// The session script; by default the setting SessionScript, relative to the program's folder.
        /// </summary>
        public string ScriptFile { get; set; }

        private string scriptDir;

        public void RunTerminalServerSession(SessionData sessionData)
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.ScriptFile ?? ConfigurationManager.AppSettings["SessionScript"]);
            this.scriptDir = Path.GetDirectoryName(Path.GetFullPath(script));
            Queue<string> lines = new Queue<string>(File.ReadAllLines(script).Where(x => x.Trim().Length > 0 && !x.StartsWith("#")));
            ScreenStructure screen = null;

            while (lines.Count > 0)
            {
                string[] p = lines.Dequeue().Split('|');

                switch (p[0].Trim().ToUpperInvariant())
                {
                    case "VERSION":
                        sessionData.SessionVersionElvazo = p[1];

                        if (typeof(NetworkClientAdapter).Assembly.GetName().Version < new Version(p[2]))
                        {
                            throw new ClientTooOldException("Die Client Version ist zu alt.", new Version(p[2]));
                        }

                        break;
                    case "REFUSE":
                        throw new LoginFailedException(p[1]);
                    case "REMOTEERROR":
                        throw new RemoteProcessException(p[1]);
                    case "LOGON":
                        bool token = !string.IsNullOrEmpty(sessionData.SessionToken);

                        if (!token && (string.IsNullOrEmpty(sessionData.LoginUserId) || string.IsNullOrEmpty(sessionData.LoginPassword)))
                        {
                            throw new LoginFailedException("Benutzer oder Kennwort fehlt.");
                        }

                        Console.WriteLine("LOGON {0} {1}", sessionData.LoginUserId, token ? "TOKEN " + sessionData.SessionToken : "PASSWORD");
                        sessionData.ServerFeatures = p.Length > 1 ? p[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => (ServerFeature)Enum.Parse(typeof(ServerFeature), x.Trim())).ToList() : new List<ServerFeature>();
                        if (sessionData.IsFeatureSupported(ServerFeature.ConfigCloudStorage) && sessionData.ConfigClient.PresentationConfig == null)
                        {
                            // The server keeps the presentation settings; the stand-in keeps none and hands new ones.
                            sessionData.ConfigClient.PresentationConfig = new ConfigPresentation();
                        }

                        this.LoggedOn?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        break;
                    case "MASK":
                    case "MENU":
                        screen = p[0] == "MENU" ? new ScreenStructureMenu() : new ScreenStructure();
                        screen.Name = p[2];
                        screen.ProgramName = p[1];
                        screen.MaskName = p[2];
                        break;
                    case "SHOW":
                        sessionData.Screens.Add(screen);
                        ContainerSizeRequestedEventArgs cts = new ContainerSizeRequestedEventArgs(sessionData);
                        this.ContainerSizeRequestedEvent?.Invoke(this, cts);
                        Console.WriteLine("CTS {0}", cts.ContainerSize);

                        if (!this.RequestScreen(sessionData, screen))
                        {
                            return;
                        }

                        break;
                    case "STATUS":
                        sessionData.Status = new ScreenStatus() { Text = p[1] };
                        this.ShowStatusEvent?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        sessionData.Status = null;
                        break;
                    case "COMMAND":
                        sessionData.Command = p[1];
                        this.ExecuteCommand?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        break;
                    case "POLICY":
                        sessionData.Policy = new List<string>();

                        while (lines.Peek() != "ENDPOLICY")
                        {
                            sessionData.Policy.Add(lines.Dequeue());
                        }

                        lines.Dequeue();
                        this.PolicyReceived?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        break;
                    case "INVALIDCHARS":
                        bool[] mask = Enumerable.Range(0, 256).Select(x => p[1].IndexOf((char)x) < 0).ToArray();
                        this.InvalidCharSetEvent?.Invoke(this, new InvalidCharSetEventArgs(sessionData) { InvalidCharMask = mask });
                        break;
                    case "EXTINDEX":
                        ExtendedIndexRequestedEventArgs xix = new ExtendedIndexRequestedEventArgs(sessionData);
                        this.ExtendedIndexRequestedEvent?.Invoke(this, xix);
                        Console.WriteLine("XIX {0}", xix.ExtendedIndex);
                        break;
                    case "DOWNLOAD":
                        sessionData.FileDownloadData = lines.Dequeue();
                        this.FileDownloadStarted?.Invoke(this, new NetworkClientEventArgs(sessionData));

                        while (lines.Peek() != "ENDDOWNLOAD")
                        {
                            sessionData.FileDownloadData = lines.Dequeue();
                            this.FileDownloadRecordReceived?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        }

                        lines.Dequeue();
                        FileDownloadParameter parameter = new FileDownloadParameter() { ProgrammName = p[1], Listenvariante = p[2], Zieldatei = p.Length > 3 ? p[3] : null };
                        this.FileDownloadCompleted?.Invoke(this, new FileDownloadCompletedEventArgs(sessionData) { FileDownloadParameter = parameter });
                        break;
                    case "DELAYED":
                        sessionData.DelayedDownload = p[1];
                        sessionData.DelayedDownloadAction = (DelayedDownloadAction)Enum.Parse(typeof(DelayedDownloadAction), p[2]);

                        if (!this.RequestScreen(sessionData, screen))
                        {
                            return;
                        }

                        break;
                    case "FILEREQUEST":
                        BinaryFileRequestedEventArgs request = new BinaryFileRequestedEventArgs(sessionData) { FileName = this.Local(p[1]), Convert = (ImportConvertMode)Enum.Parse(typeof(ImportConvertMode), p[2]) };
                        this.BinaryFileRequested?.Invoke(this, request);
                        Console.WriteLine("BINARY {0} {1}", p[1], request.BinaryStream == null ? 0 : request.BinaryStream.Length);
                        break;
                    case "COPY":
                        FileCopyRequestedEventArgs copy = new FileCopyRequestedEventArgs(sessionData) { SourceFile = this.Local(p[1]), DestinationFile = Environment.ExpandEnvironmentVariables(p[2]), Mode = (FileCopyMode)Enum.Parse(typeof(FileCopyMode), p[3]) };
                        this.FileCopyRequestedEvent?.Invoke(this, copy);
                        Console.WriteLine("COPY {0}", copy.DestinationFileName);
                        break;
                    case "SHELLLINK":
                        this.CreateShellLink?.Invoke(this, new CreateShellLinkEventArgs(sessionData) { FileName = this.Local(p[1]) });
                        break;
                    case "CLEARFOLDER":
                        this.ClearFolder?.Invoke(this, new ClearFolderEventArgs(sessionData));
                        break;
                    case "ARCHIVE":
                        this.ArchiveRequest?.Invoke(this, new ArchiveRequestEventArgs(sessionData) { ArchiveRequest = p[1] });
                        break;
                    case "SAVECONFIG":
                        this.SaveConfig?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        break;
                    case "CLEARLOGIN":
                        this.ClearRememberedLogin?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        break;
                    case "END":
                        sessionData.TerminatingUBIDX = p[1];
                        return;
                    default:
                        this.AddElement(screen, p);
                        break;
                }
            }
        }

        /// <summary>
        /// A line of a mask: a field, a function, a container's column or record, pages, an image or a policy line of the screen.
        /// </summary>
        private void AddElement(ScreenStructure screen, string[] p)
        {
            ScreenContainer container = screen.Elements.OfType<ScreenContainer>().LastOrDefault();

            switch (p[0])
            {
                case "FIELD":
                    screen.Elements.Add(new ScreenField() { Name = p[1], Data = p[2], Description = p.Length > 3 ? p[3] : null });
                    break;
                case "FIELDFUNCTION":
                    screen.Elements.OfType<ScreenField>().Last().Elements.Add(new ScreenFunction() { Name = p[1], Text = p[2] });
                    break;
                case "FUNCTION":
                    screen.Elements.Add(new ScreenFunction() { Name = p[1], Text = p[2], Icon = p.Length > 3 ? Resources.ResourceIcon.GetResoure(p[3]) : null });
                    break;
                case "ADDFUNCTION":
                    screen.Elements.Add(new ScreenFunctionAdditional() { Name = p[1], Text = p[2] });
                    break;
                case "EXTAPP":
                    screen.Elements.Add(new ScreenFunctionExternalApp() { Name = p[1], Text = p[2], CommandLine = p[3] });
                    break;
                case "COLUMN":
                    if (container == null)
                    {
                        container = new ScreenContainer() { Name = "CONTAINER" };
                        screen.Elements.Add(container);
                    }

                    container.Columns.Add(new ScreenColumn() { Name = p[1], Title = p[1], DataType = (DataType)Enum.Parse(typeof(DataType), p[2]) });
                    break;
                case "RECORD":
                case "SUBRECORD":
                    ScreenRecord record = new ScreenRecord() { Key = p[1] };
                    record.Cells.AddRange(p.Skip(2).Select(x => new ScreenCell() { FirstLine = x }));
                    (p[0] == "RECORD" ? container.Records : container.Records.Last().SubRecords).Add(record);
                    break;
                case "PAGES":
                    screen.Elements.Add(new ScreenPages() { Name = p[1], Icon = Resources.ResourceIcon.GetResoure(p[2]) });
                    break;
                case "IMAGE":
                    bool ifs = p[2] == "IFS";
                    screen.Elements.Add(new ScreenImage() { Name = ifs ? p[1] : this.Local(p[1]), IfsImage = ifs, Size = Convert.ToInt64(p[3]) });
                    break;
                case "SCREENPOLICY":
                    screen.Policy.Add(p[1]);
                    break;
                default:
                    throw new InvalidDataException("Unbekannte Zeile im Sitzungsskript: " + string.Join("|", p));
            }
        }

        /// <summary>
        /// Requests the screen until the view's own action comes back; false when the window was closed.
        /// </summary>
        private bool RequestScreen(SessionData sessionData, ScreenStructure screen)
        {
            while (true)
            {
                RequestScreenEventArgs e = new RequestScreenEventArgs(sessionData) { CanRetrieveAdditionalData = true };
                this.RequestScreenEvent?.Invoke(this, e);

                if (e.Action is LoadBinaryFileAction)
                {
                    LoadBinaryFileAction load = (LoadBinaryFileAction)e.Action;
                    string file = Path.Combine(this.scriptDir, "ifs", load.FileName.TrimStart('/', '\\'));

                    using (load.TargetStream)
                    {
                        if (File.Exists(file))
                        {
                            byte[] data = File.ReadAllBytes(file);
                            load.TargetStream.Write(data, 0, data.Length);
                        }
                    }

                    this.BinaryFileLoaded?.Invoke(this, new BinaryFileLoadedEventArgs(sessionData) { FileName = load.FileName });
                    continue;
                }

                EnterAction enter = e.Action as EnterAction;

                if (enter != null)
                {
                    Console.WriteLine("ENTER {0}/{1} function={2} menu={3} task={4} record={5}", screen.ProgramName, screen.MaskName, enter.Function == null ? null : enter.Function.Name ?? enter.Function.Text, enter.MenuCommand, enter.TaskItem == null ? null : enter.TaskItem.Name, enter.Record == null ? null : enter.Record.Key);

                    foreach (ScreenField field in screen.Elements.WhereScreenElement(x => x is ScreenField))
                    {
                        Console.WriteLine("FIELD {0}={1}", field.Name, field.Data);
                    }

                    ScreenFunctionExternalApp app = enter.Function as ScreenFunctionExternalApp;

                    if (app != null)
                    {
                        ReplaceVarsEventArgs rve = new ReplaceVarsEventArgs(sessionData) { SourceString = app.CommandLine, CurrentScreen = screen, CurrentRecord = enter.Record };
                        this.ReplaceVars?.Invoke(this, rve);
                        sessionData.Command = rve.TargetString;
                        this.ExecuteCommand?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        continue;
                    }

                    return true;
                }

                if (e.Action is MessageAction)
                {
                    Console.WriteLine("MESSAGE {0}", ((MessageAction)e.Action).Answer);
                    return true;
                }

                Console.WriteLine("CLOSED");
                return false;
            }
        }

        /// <summary>
        /// A file of the script: a relative path stands in the script's folder.
        /// </summary>
        private string Local(string file)
        {
            return Path.Combine(this.scriptDir, file);
        }
    }
}
