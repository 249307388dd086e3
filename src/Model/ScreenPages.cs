/*
 * A screen element that carries only an icon resource.
 */
using ELVAZO.NetworkClient.Resources;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenPages : ScreenElement
    {
        public ResourceIcon Icon { get; set; }
    }
}
