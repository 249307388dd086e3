using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// A screen element holding child elements, columns and records. The constructor creates all
    /// three lists, so they start empty rather than null unless a setter assigns null.
    /// </summary>
    public class ScreenContainer : ScreenElement
    {
        public ScreenContainer()
        {
            this.Elements = new List<ScreenElement>();
            this.Columns = new List<ScreenColumn>();
            this.Records = new List<ScreenRecord>();
        }

        public List<ScreenElement> Elements { get; set; }

        public List<ScreenColumn> Columns { get; set; }

        public List<ScreenRecord> Records { get; set; }
    }
}
