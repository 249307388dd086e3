/*
 * Action pairing a binary file name with a target stream.
 */
using System.IO;

namespace ELVAZO.NetworkClient.Model.Actions
{
    public class LoadBinaryFileAction : ActionBase
    {
        public string FileName { get; set; }

        public Stream TargetStream { get; set; }
    }
}
