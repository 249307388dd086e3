/*
 * A record keyed by a string, holding its cells and nested records, so records form a tree of any
 * depth. The constructor starts both lists empty, so a new record can be filled at once.
 */
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenRecord
    {
        public ScreenRecord()
        {
            this.Cells = new List<ScreenCell>();
            this.SubRecords = new List<ScreenRecord>();
        }

        public string Key { get; set; }

        public List<ScreenCell> Cells { get; set; }

        public List<ScreenRecord> SubRecords { get; set; }
    }
}
