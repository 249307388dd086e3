using System;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;

namespace ELVAZO.NetworkClient.View
{
    // Placeholder until issue 8 (Windows Forms view) lands.
    public class NetworkClientView : INetworkClientView
    {
        public void Init(SessionData sessionData)
        {
            throw new NotImplementedException();
        }

        public void Uninit()
        {
            throw new NotImplementedException();
        }

        public ActionBase RequestLoginData(LoginInformation loginInformation, SessionData sessionData)
        {
            throw new NotImplementedException();
        }

        public void HideLogin(SessionData sessionData)
        {
            throw new NotImplementedException();
        }

        public ActionBase RequestScreen(SessionData sessionData)
        {
            throw new NotImplementedException();
        }

        public int BuildScreenAndCalcContainerSize(SessionData sessionData)
        {
            throw new NotImplementedException();
        }

        public void ShowStatus(SessionData sessionData)
        {
            throw new NotImplementedException();
        }

        public void DisplayError(SessionData sessionData, string message)
        {
            throw new NotImplementedException();
        }

        public void Setup(SessionData sessionData)
        {
            throw new NotImplementedException();
        }

        public ActionBase ShowDialog(SessionData sessionData, ScreenDialogSave dialog)
        {
            throw new NotImplementedException();
        }
    }
}
