/*
 * The button set of a message: Ok, Back or a question.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum MessageButtons
    {
        Ok,
        Back,
        Question
    }
}
