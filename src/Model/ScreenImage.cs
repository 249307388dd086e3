/*
 * A screen element holding a multi-size image resource, with a flag and a size value.
 */
using ELVAZO.NetworkClient.Resources;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenImage : ScreenElement
    {
        public ResourceMultiSizeImage Image { get; set; }

        public bool IfsImage { get; set; }

        public long Size { get; set; }
    }
}
