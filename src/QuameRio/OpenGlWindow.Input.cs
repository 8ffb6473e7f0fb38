/*
 * Forwards the text and password input calls to the view. Only ShowTextInput alters its arguments,
 * nudging the field when a smaller relative font size is used.
 */
namespace QuameRio;

public partial class OpenGlWindow : 
	INativeTextAreaWindow
{
    public void ShowTextInput (Color bg, Color fg, bool multiline, int maxchars, PointF p, SizeF s, string str,
        int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb,
        WindowInputHandler realtimecb)
    {
        // horrific kludge to fix alignment issue when reducing font size in a UI_Options_Listing_LineEditView
        if (relativefontsize != -1) {
            // Sizes 1 and 2 move the origin and shrink the size by equal amounts, so X+Width and
            // Y+Height stay put. For example, size 2 turns p (10,20), s (100,30) into p (11,23), s
            // (99,27). Any other value, including -1, passes unchanged.
            if (relativefontsize == 1) {
                p = new PointF (p.X, p.Y + 2);
                s = new SizeF (s.Width, s.Height - 2);
            } else if (relativefontsize == 2) {
                p = new PointF (p.X + 1, p.Y + 3);
                s = new SizeF (s.Width - 1, s.Height - 3);
            }
        }
        openGLView.ShowInput (bg, fg, multiline, maxchars, p, s, str, relativefontsize, cb, realtimecb);
    }
    public void HideTextInput ()
    {
        openGLView.UserHideInput ();
    }
    public void CommitTextInput ()
    {
        // Both commit calls submit with InputSubmitType.Normal.
        openGLView.CommitInput (InputSubmitType.Normal);
    }
    public void ChangeTextInput (PointF? p, SizeF? s)
    {
        openGLView.ChangeInput (p, s);
    }

	public void ShowPasswordInput (Color bg, Color fg, int maxchars, PointF p, SizeF s, string str, int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
	{
        openGLView.ShowPasswordInput (bg, fg, maxchars, p, s, str, relativefontsize, cb, realtimecb);
    }
	public void HidePasswordInput ()
	{
        openGLView.HidePasswordInput ();
    }
	public void CommitPasswordInput ()
	{
        openGLView.CommitPasswordInput (InputSubmitType.Normal);
    }
	public void ChangePasswordInput (PointF? p, SizeF? s)
	{
        openGLView.ChangePasswordInput (p, s);
    }
}
