/*
 * Settings for a save dialog: title, file name, filter with its index, and start directory.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenDialogSave
    {
        public string Title { get; set; }

        public string Filename { get; set; }

        public string Filter { get; set; }

        public int FilterIndex { get; set; }

        public string InitialDir { get; set; }
    }
}
