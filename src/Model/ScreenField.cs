/*
 * A screen element for a field. It holds the data, a description, a default value, range bounds,
 * info text, a display mode, a set of flags and optional colours, plus its own nested Elements,
 * which ScreenElementExtensions searches.
 */
using System.Collections.Generic;
using System.Drawing;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenField : ScreenElement
    {
        public ScreenField()
        {
            // Starts empty so children can be added at once; Flatten also skips a null list.
            this.Elements = new List<ScreenElement>();
        }

        public List<ScreenElement> Elements { get; set; }

        public string Data { get; set; }

        public string Description { get; set; }

        public string DefaultValue { get; set; }

        public string RangeLow { get; set; }

        public string RangeHigh { get; set; }

        public string InfoBox { get; set; }

        public FieldDisplayMode DisplayMode { get; set; }

        public bool Hidden { get; set; }

        public bool Invisible { get; set; }

        public bool HasPolicy { get; set; }

        public bool MustModify { get; set; }

        public bool MustVisit { get; set; }

        public bool MustNotBlank { get; set; }

        public bool MustBlank { get; set; }

        public bool SelectText { get; set; }

        public Color? ColorField { get; set; }

        public Color? ColorText { get; set; }

        public Color? ColorTitle { get; set; }
    }
}
