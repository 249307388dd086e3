/*
 * Records what a session asks of its view and answers each request from a queue of functions, so
 * tests can script a whole session. Login, screen, question and dialog requests all take from the
 * one Answers queue in the order they are called. Each function gets the current SessionData, so
 * it can build its action from the session's state. Init, Uninit, Login and HideLogin are logged
 * by name in Calls, while messages, dialogs, screens and errors go into their own lists for
 * assertions.
 */
using System;
using System.Collections.Generic;
using ELVAZO.NetworkClient;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Tests
{
    /// <summary>
    /// A view that answers the login, the screens, the questions and the dialogs from a queue (empty: cancel or close).
    /// </summary>
    public class TestView : INetworkClientView
    {
        /// <summary>
        /// Every requesting method draws from this queue; once it is empty, Next returns null
        /// instead of throwing.
        /// </summary>
        public Queue<Func<SessionData, ActionBase>> Answers = new Queue<Func<SessionData, ActionBase>>();
        public List<string> Calls = new List<string>();
        public List<string> Errors = new List<string>();
        public List<ScreenMessage> Messages = new List<ScreenMessage>();
        public List<ScreenDialogSave> Dialogs = new List<ScreenDialogSave>();
        public List<ScreenStructure> Screens = new List<ScreenStructure>();
        public LoginInformation LoginInformation;

        public void Init(SessionData sessionData)
        {
            this.Calls.Add("Init");
        }

        public void Uninit()
        {
            this.Calls.Add("Uninit");
        }

        public ActionBase RequestLoginData(LoginInformation loginInformation, SessionData sessionData)
        {
            this.Calls.Add("Login");
            // Kept so a test can check what the login dialog was given.
            this.LoginInformation = loginInformation;
            return this.Next(sessionData);
        }

        public void HideLogin(SessionData sessionData)
        {
            this.Calls.Add("HideLogin");
        }

        public ActionBase RequestScreen(SessionData sessionData)
        {
            if (sessionData.Message != null)
            {
                this.Messages.Add(sessionData.Message);
                // Only question messages use up a queued answer; any other message is answered
                // with Ok at once, so scripts need no entry for plain notices.
                return sessionData.Message.Buttons == MessageButtons.Question ? this.Next(sessionData) : new MessageAction() { Answer = MessageAnswer.Ok };
            }

            // Records the topmost screen, the last in the list, so at least one screen must exist
            // whenever no message is pending.
            this.Screens.Add(sessionData.Screens[sessionData.Screens.Count - 1]);
            return this.Next(sessionData);
        }

        public int BuildScreenAndCalcContainerSize(SessionData sessionData)
        {
            // The same value whatever the screen holds.
            return 12;
        }

        public void ShowStatus(SessionData sessionData)
        {
        }

        public void DisplayError(SessionData sessionData, string message)
        {
            this.Errors.Add(message);
        }

        public void Setup(SessionData sessionData)
        {
        }

        public ActionBase ShowDialog(SessionData sessionData, ScreenDialogSave dialog)
        {
            this.Dialogs.Add(dialog);
            return this.Next(sessionData);
        }

        private ActionBase Next(SessionData sessionData)
        {
            return this.Answers.Count > 0 ? this.Answers.Dequeue()(sessionData) : null;
        }
    }
}
