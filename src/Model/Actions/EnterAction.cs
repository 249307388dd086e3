/*
 * Action carrying a screen function, a menu command string, a ScreenAufgabengruppenItem and a
 * record.
 */
namespace ELVAZO.NetworkClient.Model.Actions
{
    public class EnterAction : ActionBase
    {
        public ScreenFunction Function { get; set; }

        public string MenuCommand { get; set; }

        public ScreenAufgabengruppenItem TaskItem { get; set; }

        public ScreenRecord Record { get; set; }
    }
}
