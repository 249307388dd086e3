/*
 * One screen as a tree of elements, with its program and mask names, a policy list, the field to
 * focus, mask presentation settings and icons. The constructor starts Elements and Policy empty,
 * and ScreenElementExtensions searches Elements.
 */
using System.Collections.Generic;
using ELVAZO.NetworkClient.Resources;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenStructure : ScreenElement
    {
        public ScreenStructure()
        {
            this.Elements = new List<ScreenElement>();
            this.Policy = new List<string>();
        }

        public string ProgramName { get; set; }

        public string MaskName { get; set; }

        public List<ScreenElement> Elements { get; set; }

        public List<string> Policy { get; set; }

        public bool PolicyApplied { get; set; }

        public bool HasPolicy { get; set; }

        public ScreenField PolicyFocus { get; set; }

        /// <summary>
        /// ResourceProvider stores these settings per server, library, program name and mask name,
        /// as Mask_PROGRAM_MASK.xml.
        /// </summary>
        public ConfigPresentationMask MaskPresentationConfig { get; set; }

        public int RequestedContainerSize { get; set; }

        public ResourceIcon Icon { get; set; }

        public ResourceIcon CustomIcon { get; set; }
    }
}
