/*
 * The abstract base of screen elements, giving each one a Name.
 */
namespace ELVAZO.NetworkClient.Model
{
    public abstract class ScreenElement
    {
        public string Name { get; set; }
    }
}
