// Stand-in for Windows Forms (not shipped by .NET on Linux): a control has no window here; it
// belongs to the thread that created it, and Invoke/BeginInvoke run work on that thread's loop.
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
            get
            {
                CreateHandle();
                return IntPtr.Zero;
            }
        }

        public bool IsHandleCreated => _handleCreated;

        public bool InvokeRequired => !_context.IsOwnThread;

        public string Text { get; set; }

        public bool Visible { get; set; }

        protected virtual void CreateHandle()
        {
            _handleCreated = true;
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

    public class Form : Control
    {
        public event EventHandler Closed;

        public void Show()
        {
            Visible = true;
        }

        public void Close()
        {
            Visible = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
