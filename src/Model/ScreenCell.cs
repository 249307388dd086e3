/*
 * A cell with a FirstLine string and a multi-size image.
 */
using ELVAZO.NetworkClient.Resources;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenCell
    {
        public string FirstLine { get; set; }

        public ResourceMultiSizeImage Image { get; set; }
    }
}
