// Stand-in for Windows Forms (not shipped by .NET on Linux): a control has no window here; it
// belongs to the thread that created it, and Invoke/BeginInvoke run work on that thread's loop.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace System.Windows.Forms
{
    public interface IWin32Window
    {
        IntPtr Handle { get; }
    }

    public class Control : Component, IWin32Window
    {
        private readonly WindowsFormsSynchronizationContext _context;
        private bool _handleCreated;

        public Control()
        {
            _context = WindowsFormsSynchronizationContext.InstallIfNeeded();
        }

        public IntPtr Handle
        {
            // Marks the handle as created but always returns IntPtr.Zero, whereas Windows Forms
            // returns a real window handle here.
            get
            {
                CreateHandle();
                return IntPtr.Zero;
            }
        }

        public bool IsHandleCreated => _handleCreated;

        public event EventHandler HandleCreated;

        public event MouseEventHandler MouseDown;

        public event MouseEventHandler MouseMove;

        public event MouseEventHandler MouseUp;

        public event MouseEventHandler MouseWheel;

        public event EventHandler MouseEnter;

        public event EventHandler MouseLeave;

        public event KeyEventHandler KeyDown;

        public event EventHandler LocationChanged;

        public event EventHandler SizeChanged;

        public event EventHandler Move;

        /// <summary>
        /// No keyboard here: no modifier is held.
        /// </summary>
        public static Keys ModifierKeys => Keys.None;

        public bool InvokeRequired => !_context.IsOwnThread;

        public string Text { get; set; }

        public bool Visible { get; set; }

        public System.Drawing.Rectangle Bounds { get; set; }

        public System.Drawing.Size Size
        {
            get => Bounds.Size;
            set => Bounds = new System.Drawing.Rectangle(Bounds.Location, value);
        }

        public System.Drawing.Point Location
        {
            get => Bounds.Location;
            set => Bounds = new System.Drawing.Rectangle(value, Bounds.Size);
        }

        /// <summary>
        /// A control has no frame here, so its client area is its whole size.
        /// </summary>
        public System.Drawing.Size ClientSize
        {
            get => Size;
            set => Size = value;
        }

        public Control Parent { get; internal set; }

        public ControlCollection Controls => _controls ??= new ControlCollection(this);

        private ControlCollection _controls;

        /// <summary>
        /// Moves the control to the front of its parent's children (index 0).
        /// </summary>
        public void BringToFront()
        {
            Parent?.Controls.SetChildIndex(this, 0);
        }

        /// <summary>
        /// Moves the control to the back of its parent's children.
        /// </summary>
        public void SendToBack()
        {
            Parent?.Controls.SetChildIndex(this, Parent.Controls.Count);
        }

        public void Hide()
        {
            Visible = false;
        }

        protected void SetStyle(ControlStyles flag, bool value)
        {
        }

        /// <summary>
        /// Does nothing, so no repaint ever follows, and OnPaint is never called through it. In
        /// Windows Forms this queues a repaint that ends in OnPaint.
        /// </summary>
        public void Invalidate()
        {
        }

        protected virtual void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected virtual void OnPaint(PaintEventArgs e)
        {
        }

        protected virtual void CreateHandle()
        {
            if (_handleCreated)
            {
                return;
            }
            _handleCreated = true;
            HandleCreated?.Invoke(this, EventArgs.Empty);
        }

        public IAsyncResult BeginInvoke(Delegate method) => BeginInvoke(method, null);

        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            var result = new InvokeResult();
            _context.Post(_ =>
            {
                try
                {
                    result.Value = method.DynamicInvoke(args);
                }
                finally
                {
                    result.Complete();
                }
            }, null);
            return result;
        }

        /// <summary>
        /// Returns Value and never rethrows an exception raised by the delegate. In that case Value
        /// stays null. Windows Forms' EndInvoke rethrows that exception.
        /// </summary>
        public object EndInvoke(IAsyncResult asyncResult)
        {
            var result = (InvokeResult)asyncResult;
            result.AsyncWaitHandle.WaitOne();
            return result.Value;
        }

        public object Invoke(Delegate method) => Invoke(method, null);

        public object Invoke(Delegate method, params object[] args)
        {
            object value = null;
            _context.Send(_ => value = method.DynamicInvoke(args), null);
            return value;
        }

        private sealed class InvokeResult : IAsyncResult
        {
            private readonly ManualResetEvent _done = new(false);

            public object Value { get; set; }

            public object AsyncState => null;

            public WaitHandle AsyncWaitHandle => _done;

            public bool CompletedSynchronously => false;

            public bool IsCompleted { get; private set; }

            public void Complete()
            {
                IsCompleted = true;
                _done.Set();
            }
        }
    }

    /// <summary>
    /// A control's children, front (index 0) to back.
    /// </summary>
    public class ControlCollection : IEnumerable
    {
        private readonly Control _owner;
        private readonly List<Control> _items = new();

        internal ControlCollection(Control owner)
        {
            _owner = owner;
        }

        public int Count => _items.Count;

        /// <summary>
        /// Appends without checking whether value already belongs to another parent or is already
        /// in this list. Windows Forms first removes the control from its old parent.
        /// </summary>
        public void Add(Control value)
        {
            _items.Add(value);
            value.Parent = _owner;
        }

        public void Remove(Control value)
        {
            if (_items.Remove(value))
            {
                value.Parent = null;
            }
        }

        public int GetChildIndex(Control child) => _items.IndexOf(child);

        public void SetChildIndex(Control child, int newIndex)
        {
            _items.Remove(child);
            _items.Insert(newIndex, child);
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public enum FormBorderStyle
    {
        None = 0,
    }

    public enum FormWindowState
    {
        Normal = 0,
        Minimized = 1,
        Maximized = 2,
    }

    public enum FormStartPosition
    {
        Manual = 0,
        CenterScreen = 1,
    }

    public class Form : Control
    {
        private bool _loaded;

        public event EventHandler Closed;

        public event EventHandler Load;

        public event FormClosingEventHandler FormClosing;

        public event FormClosedEventHandler FormClosed;

        public System.Drawing.Icon Icon { get; set; }

        public FormWindowState WindowState { get; set; }

        public bool TopMost { get; set; }

        public bool ShowInTaskbar { get; set; }

        public FormBorderStyle FormBorderStyle { get; set; }

        public bool MaximizeBox { get; set; }

        public bool MinimizeBox { get; set; }

        public bool ControlBox { get; set; }

        public FormStartPosition StartPosition { get; set; }

        public System.Drawing.Color BackColor { get; set; }

        public System.Drawing.Color TransparencyKey { get; set; }

        /// <summary>
        /// Raises Load the first time the form is shown, as Windows Forms does.
        /// </summary>
        public void Show()
        {
            if (!_loaded)
            {
                _loaded = true;
                Load?.Invoke(this, EventArgs.Empty);
            }
            Visible = true;
        }

        /// <summary>
        /// Does nothing: there is no window to activate.
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>
        /// Asks FormClosing (which may cancel), then hides the form and raises Closed and FormClosed.
        /// </summary>
        public void Close()
        {
            var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
            FormClosing?.Invoke(this, closing);
            if (closing.Cancel)
            {
                return;
            }
            // Only hides the form and raises the events. Unlike Windows Forms, the form is not
            // disposed after closing.
            Visible = false;
            Closed?.Invoke(this, EventArgs.Empty);
            FormClosed?.Invoke(this, new FormClosedEventArgs());
        }
    }
}
