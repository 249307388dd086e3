/*
 * A screen element for a function, carried as a text and an icon resource.
 */
using ELVAZO.NetworkClient.Resources;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunction : ScreenElement
    {
        public string Text { get; set; }

        public ResourceIcon Icon { get; set; }
    }
}
