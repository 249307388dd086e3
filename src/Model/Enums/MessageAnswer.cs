/*
 * The answer held by MessageAction; None is the zero default.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum MessageAnswer
    {
        None,
        Ok,
        Yes,
        No
    }
}
