/*
 * Shows a borderless splash image on its own background thread with a message loop, and can be
 * closed from any thread. The constructor loads the image and sizes the form to it. Show starts
 * Application.Run on a new thread, and the HandleCreated hook posts Init onto that thread, where
 * it sets _did_init and raises the window. Close and Dispose re-post themselves onto that thread,
 * release the image under _lock, and call base.Close only after Init has run.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using System.Drawing;
using CalriRio;
using System.Windows.Forms.VisualStyles;

namespace Zalsabex.Client
{
    public interface ISplashScreen : IDisposable
    {
        void Show();
        void Close();
    }

	public class SplashScreen : Form, ISplashScreen
	{
        private bool _did_init;
        private Image _image;
        private readonly object _lock = new object();

		public SplashScreen()
		{
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

		    // A null path leaves _image null, so the throw below stops construction before any
		    // form is shown.
		    String img_path = AppEnvironment.PathForResource("splash.png", false);
		    if (img_path != null)
			{
			    _image = Image.FromFile(img_path);
			}
            if (_image == null)
			{
				throw new Exception("failed to find splash.png");
			}

			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.None;
			MaximizeBox = false;
			MinimizeBox = false;
			ControlBox = false;
			TopMost = true;
			// OnPaint clears to this same colour, so areas the image leaves uncovered match the
			// TransparencyKey.
			BackColor = Color.FromArgb(0, 0, 0, 0);
			TransparencyKey = Color.FromArgb(0, 0, 0, 0);
			StartPosition = FormStartPosition.CenterScreen;
			Size = _image.Size;
		}

		/// <summary>
		/// Left empty so only OnPaint fills the surface.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(Color.FromArgb(0, 0, 0, 0));
			lock (_lock)
			{
				if (_image != null)
				{
					e.Graphics.DrawImage(_image, new Rectangle(0, 0, Size.Width, Size.Height));
				}
			}
			// Topmost holds only until the first paint; Init raises it once, after the handle
			// exists.
			if (TopMost == true)
			{
				TopMost = false;
			}
		}

		public void Show()
		{
		    // Hooked before the thread starts so the handler is in place when Application.Run
		    // creates the handle.
		    HandleCreated += delegate(object sender, EventArgs args) {
		        BeginInvoke(new ThreadStart(delegate {
		            Init();
		        }));
		    };
		    new Thread(new ThreadStart(delegate() {
		        System.Windows.Forms.Application.Run(this);
		    })) { IsBackground = true }.Start();
		}

	    private void Init()
		{
		    lock (_lock)
		    {
		    _did_init = true;
		    if(_image != null) {
				TopMost = true;
			}
            else
            {
                BeginInvoke(new MethodInvoker(Close));
            }
		    }
	    }

        /// <summary>
        /// If Close runs before Init, the image is disposed but base.Close is skipped; Init then
        /// finds _image null and posts Close again, which closes the form.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Close));
                return;
            }
            if(_image != null)
            {
                _image.Dispose();
                _image = null;
            }
            if(_did_init) base.Close();
            }
        }

	    /// <summary>
	    /// Hides Form.Dispose with new, so only calls through a SplashScreen or ISplashScreen
	    /// reference reach it.
	    /// </summary>
	    public new void Dispose()
		{
		    if (InvokeRequired)
		    {
		        BeginInvoke(new MethodInvoker(Dispose));
		        return;
		    }
		    Close();
			base.Dispose();
		}
	}
}
