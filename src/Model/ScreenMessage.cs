/*
 * A message for the user: its text, heading line, link, message type and buttons. It is no
 * ScreenElement; SessionData holds it as Message.
 */
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenMessage
    {
        public string Text { get; set; }

        public string HeadingLine { get; set; }

        public string Link { get; set; }

        public MessageType MessageType { get; set; }

        public MessageButtons Buttons { get; set; }
    }
}
