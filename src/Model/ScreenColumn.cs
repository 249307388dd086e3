/*
 * A column of a container: its title, its data type and an optional alternative color, which is
 * null when unset.
 */
using System.Drawing;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenColumn : ScreenElement
    {
        public string Title { get; set; }

        public DataType DataType { get; set; }

        public Color? AlternativeColor { get; set; }
    }
}
