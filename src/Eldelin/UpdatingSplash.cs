/*
 * Shows a borderless, centred splash form sized to an image and draws a white progress bar three
 * pixels high along its bottom edge. Percent and Close may be called from any thread: off the UI
 * thread they re-post themselves through BeginInvoke, and on it they store the value and repaint,
 * or release the image. The constructor throws when the image cannot be located.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
namespace Eldelin
{
    public class UpdatingSplash : Form
    {
        Image _image;
        #region percent complete
        double _pct;
        public double Percent
        {
            set
            {
                if (InvokeRequired)
                {
                    // Queues this same setter on the UI thread without blocking the caller, so the
                    // assignment happens later.
                    BeginInvoke(new Action(() => { Percent = value; }));
                }
                else
                {
                    _pct = value;
                    // Schedules a repaint so OnPaint redraws the bar with the new value.
                    Invalidate();
                }
            }
        }
        #endregion

        public UpdatingSplash()
        {
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            var path = Zalsabex.AppEnvironment.PathForResource("splash.png", false);
            if (path != null)
                _image = Image.FromFile(path);
            if (_image == null)
                throw new Exception("failed to find splash.png");

            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            // Matching the image size means OnPaint draws it at one-to-one scale.
            Size = new Size(_image.Size.Width, _image.Size.Height);
        }

        public void Error(string errormessage, string title)
        {
            MessageBox.Show(this, errormessage, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public bool ErrorOkCancel(string errormessage, string title)
        {
            return (MessageBox.Show(this, errormessage, title,
                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK);
        }

        public new void Close()
        {
            if (InvokeRequired)
            {
                // Returns at once, and the form closes once the UI thread runs the queued call.
                BeginInvoke(new Action(Close));
            }
            else
            {
                _image.Dispose();
                _image = null;
                base.Close();
            }
        }

        #region drawing

        /// <summary>
        /// Left empty because OnPaint covers the whole form with the image, so no background erase
        /// is needed.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // do nothing
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(_image, new Rectangle(0, 0, Size.Width, Size.Height));
            int l = 0;
            int t = Size.Height - 3;
            int w = Size.Width;
            int h = 3;
            // The bar width is a fraction of the form width out of 100: on a 400-pixel form, 25
            // gives (int)(400 * 0.25) = 100 pixels.
            e.Graphics.FillRectangle(Brushes.White, new Rectangle(l, t, (int)(w * (_pct / 100)), h));
        }

        #endregion
    }
}
