/*
 * Builds an 800×600 window with a scrolling, top-down panel for screen content, a bottom panel for
 * function buttons and a status strip, which other code fills. KeyPreview lets the form's KeyDown
 * see keys before the focused control. IsClosed turns true once closing starts, so a polling loop
 * can stop.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.View
{
    /// <summary>
    /// The main window: the screen's elements, the function buttons below them and the status line.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            this.Size = new Size(800, 600);
            this.KeyPreview = true;
            this.Content = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            this.Functions = new FlowLayoutPanel() { Dock = DockStyle.Bottom, AutoSize = true };
            this.StatusLabel = new ToolStripStatusLabel();
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(this.StatusLabel);
            // Content is added first and so is laid out last by docking; it fills the space the
            // two bottom-docked controls leave.
            this.Controls.Add(this.Content);
            this.Controls.Add(this.Functions);
            this.Controls.Add(statusStrip);
            this.FormClosing += (s, e) => this.IsClosed = true;
        }

        public FlowLayoutPanel Content { get; private set; }

        public FlowLayoutPanel Functions { get; private set; }

        public ToolStripStatusLabel StatusLabel { get; private set; }

        public bool IsClosed { get; private set; }
    }
}
