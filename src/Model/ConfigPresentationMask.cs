/*
 * Holds a container size and the name of the last used FileMaker file.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ConfigPresentationMask
    {
        public int ContainerSize { get; set; }

        public string LastUsedFileMakerFile { get; set; }
    }
}
