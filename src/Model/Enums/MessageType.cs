/*
 * The severity of a message, plus a kind for a completed delayed download.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum MessageType
    {
        Information,
        Warning,
        Error,
        DelayedDownloadComplete
    }
}
