/*
 * Contract for a controller that holds an adapter and a view in settable properties and raises
 * events around closing, login, field sending and screen painting. It starts programs either from
 * a command line or by name with a start type and a byte. The second StartProgramParm overload
 * adds a fixed index string.
 */
using System;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient
{
    public interface INetworkClientController
    {
        event EventHandler<NetworkClientEventArgs> Closing;

        event EventHandler<NetworkClientEventArgs> LoggedOn;

        event EventHandler<NetworkClientEventArgs> LoginCanceled;

        event EventHandler<NetworkClientEventArgs> BeforeSendingFields;

        event EventHandler<NetworkClientEventArgs> BeforePaintingScreen;

        INetworkClientAdapter Adapter { get; set; }

        INetworkClientView View { get; set; }

        string StartProgram(string commandLine);

        string StartProgramParm(string pgmName, ProgramStartType startType, byte lstFkt);

        string StartProgramParm(string pgmName, ProgramStartType startType, byte lstFkt, string fixIndex);
    }
}
