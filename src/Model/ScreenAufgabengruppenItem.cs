/*
 * A screen element with a Befehl string, an Ubidx string and a resource icon.
 */
using ELVAZO.NetworkClient.Resources;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenAufgabengruppenItem : ScreenElement
    {
        public string Befehl { get; set; }

        public string Ubidx { get; set; }

        public ResourceIcon Icon { get; set; }
    }
}
