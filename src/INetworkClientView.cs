using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;

namespace ELVAZO.NetworkClient
{
    public interface INetworkClientView
    {
        void Init(SessionData sessionData);

        void Uninit();

        /// <summary>
        /// Asks the user for the configuration, user and password; null when the user cancels.
        /// </summary>
        ActionBase RequestLoginData(LoginInformation loginInformation, SessionData sessionData);

        void HideLogin(SessionData sessionData);

        /// <summary>
        /// Shows the message or the last screen of the session; null when the window was closed.
        /// </summary>
        ActionBase RequestScreen(SessionData sessionData);

        int BuildScreenAndCalcContainerSize(SessionData sessionData);

        void ShowStatus(SessionData sessionData);

        void DisplayError(SessionData sessionData, string message);

        void Setup(SessionData sessionData);

        ActionBase ShowDialog(SessionData sessionData, ScreenDialogSave dialog);
    }
}
