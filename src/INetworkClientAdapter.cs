/*
 * Contract for the adapter side of the client: events that an implementer raises, plus one method
 * that runs a terminal server session. Each event passes NetworkClientEventArgs or a subclass of
 * it, so every handler receives the session data. Some of the event data types have settable
 * members such as ContainerSize, ExtendedIndex or BinaryStream.
 */
using System;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    public interface INetworkClientAdapter
    {
        event EventHandler<InvalidCharSetEventArgs> InvalidCharSetEvent;

        event EventHandler<ContainerSizeRequestedEventArgs> ContainerSizeRequestedEvent;

        event EventHandler<ExtendedIndexRequestedEventArgs> ExtendedIndexRequestedEvent;

        /// <summary>
        /// RequestScreenEventArgs carries an ActionBase, the same base type that
        /// INetworkClientView.RequestScreen returns.
        /// </summary>
        event EventHandler<RequestScreenEventArgs> RequestScreenEvent;

        event EventHandler<NetworkClientEventArgs> ShowStatusEvent;

        event EventHandler<NetworkClientEventArgs> LoggedOn;

        event EventHandler<NetworkClientEventArgs> ExecuteCommand;

        event EventHandler<NetworkClientEventArgs> ClearRememberedLogin;

        event EventHandler<NetworkClientEventArgs> PolicyReceived;

        event EventHandler<ReplaceVarsEventArgs> ReplaceVars;

        event EventHandler<NetworkClientEventArgs> FileDownloadStarted;

        event EventHandler<NetworkClientEventArgs> FileDownloadRecordReceived;

        event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;

        event EventHandler<CreateShellLinkEventArgs> CreateShellLink;

        event EventHandler<BinaryFileLoadedEventArgs> BinaryFileLoaded;

        event EventHandler<BinaryFileRequestedEventArgs> BinaryFileRequested;

        event EventHandler<FileCopyRequestedEventArgs> FileCopyRequestedEvent;

        event EventHandler<NetworkClientEventArgs> SaveConfig;

        event EventHandler<ArchiveRequestEventArgs> ArchiveRequest;

        event EventHandler<ClearFolderEventArgs> ClearFolder;

        /// <summary>
        /// Takes the same SessionData type that every event here passes along.
        /// </summary>
        void RunTerminalServerSession(SessionData sessionData);
    }
}
