/*
 * A screen structure that also records whether it is registered.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenStructureMenu : ScreenStructure
    {
        public bool IsRegistered { get; set; }
    }
}
