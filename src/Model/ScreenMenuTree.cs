/*
 * A screen element that carries only the name of a menu file.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenMenuTree : ScreenElement
    {
        public string Menufile { get; set; }
    }
}
