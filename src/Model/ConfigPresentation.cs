/*
 * Presentation settings: an invalid character mask, the last used FileMaker paths and filter
 * index, a save path, an OSPConfig string and two layout flags.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ConfigPresentation
    {
        public bool[] InvalidCharMask { get; set; }

        public int LastUsedFileMakerFilterIndex { get; set; }

        public string LastUsedFileMakerPath { get; set; }

        public string LastUsedFileMakerPathDat { get; set; }

        public string LastUsedSavePath { get; set; }

        public string OSPConfig { get; set; }

        public bool UseUniformSizes { get; set; }

        public bool UseColumnSettings { get; set; }
    }
}
