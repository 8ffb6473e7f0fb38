/*
 * No on-screen keyboard exists here: the height stays zero, the events never fire, and the showing
 * flag stays false.
 */
using System;

namespace QuameRio;

public partial class OpenGlWindow
{
    public event Action KeyboardHeightChanged { add { } remove { } }
    public float KeyboardHeight => 0;

    public bool TouchscreenKeyboardIsShowing { get { return false; } set { } }
}
