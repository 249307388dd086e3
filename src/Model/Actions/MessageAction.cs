/*
 * Action carrying a MessageAnswer: None, Ok, Yes or No.
 */
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model.Actions
{
    public class MessageAction : ActionBase
    {
        public MessageAnswer Answer { get; set; }
    }
}
