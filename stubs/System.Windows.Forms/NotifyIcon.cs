// Stand-in for Windows Forms (not shipped by .NET on Linux): the tray icon and its menu hold
// their items and raise Click when PerformClick is called; nothing is drawn.
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Windows.Forms
{
    public class ToolStripItem : Component
    {
        public event EventHandler Click;

        public string Text { get; set; }

        public bool Enabled { get; set; } = true;

        public void PerformClick()
        {
            if (Enabled)
            {
                Click?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ToolStripMenuItem : ToolStripItem
    {
        public bool Checked { get; set; }
    }

    public class ToolStripItemCollection : List<ToolStripItem>
    {
        public new int Add(ToolStripItem value)
        {
            base.Add(value);
            return Count - 1;
        }
    }

    public class ContextMenuStrip : Component
    {
        public ToolStripItemCollection Items { get; } = new ToolStripItemCollection();
    }

    public sealed class NotifyIcon : Component
    {
        public ContextMenuStrip ContextMenuStrip { get; set; }

        public System.Drawing.Icon Icon { get; set; }

        public string Text { get; set; }

        public bool Visible { get; set; }
    }
}
