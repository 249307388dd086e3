/*
 * How FileCopyRequestedEventArgs handles an existing destination: overwrite, do not overwrite, or
 * use an alternate name.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum FileCopyMode
    {
        Overwrite,
        NoOverwrite,
        MakeAlternateFileName
    }
}
