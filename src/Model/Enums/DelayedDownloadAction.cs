/*
 * A choice among none, prompt, open or print for a delayed download.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum DelayedDownloadAction
    {
        None,
        Prompt,
        Open,
        Print
    }
}
