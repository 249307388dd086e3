/*
 * Action carrying a file name and a filter index, like the fields of ScreenDialogSave.
 */
namespace ELVAZO.NetworkClient.Model.Actions
{
    public class DialogAction : ActionBase
    {
        public string File { get; set; }

        public int FilterIndex { get; set; }
    }
}
