using System.Windows.Forms;

namespace QuameRio
{
    /// <summary>
    /// A form's full-screen state: Maximize keeps its border and bounds and spreads it borderless
    /// over its screen, Update fits it to its screen again, Restore puts the kept border and bounds
    /// back.
    /// </summary>
    internal class FullScreenFormState
    {
        FormBorderStyle _border;
        System.Drawing.Rectangle _bounds;

        public void Maximize(Form form)
        {
            _border = form.FormBorderStyle;
            _bounds = form.Bounds;
            form.FormBorderStyle = FormBorderStyle.None;
            Update(form);
        }

        public void Update(Form form)
        {
            form.Bounds = Screen.FromControl(form).Bounds;
        }

        public void Restore(Form form)
        {
            form.FormBorderStyle = _border;
            form.Bounds = _bounds;
        }
    }
}
