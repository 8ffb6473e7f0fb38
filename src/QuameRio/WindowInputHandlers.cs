namespace QuameRio
{
	/// <summary>Asked before the window closes; <c>isshutdown</c> is true when the OS is shutting down. True lets it close.</summary>
	public delegate bool WindowClosingHandler(bool isshutdown);

	/// <summary>Told the text of a native text input as it is typed.</summary>
	public delegate void WindowInputHandler(string text);

	/// <summary>Told the text of a native text input when editing ends, and how it ended.</summary>
	public delegate void SubmitWindowInputHandler(string text, InputSubmitType type);

	/// <summary>Asked whether the paths or URLs dragged over the window may be dropped.</summary>
	public delegate bool DragDropIsOkHandler(string[] paths_or_urls);

	/// <summary>Told when a drag enters (true) or leaves (false) the window.</summary>
	public delegate void DragDropEnterExitHandler(bool entered);

	/// <summary>Handed the paths or URLs dropped on the window; true when they were taken.</summary>
	public delegate bool DragDropDroppedHandler(string[] paths_or_urls);
}

namespace QuameRio
{
	/// <summary>How the user left a text input: plainly, by submitting, or by tabbing on or back.</summary>
	public enum InputSubmitType
	{
		Normal,
		Submit,
		Tab,
		ReverseTab,
	}
}

namespace QuameRio
{
	/// <summary>Told of a mouse button or touch at a point in engine units; <c>shift</c> is true while Shift is held.</summary>
	public delegate void MouseClickHandler(bool shift, float x, float y);

	/// <summary>Told of a wheel or trackpad scroll at a point in engine units: the vertical and horizontal lines (or pixels), and the gesture's phase and direction.</summary>
	public delegate void MouseWheelHandler(float x, float y, double verticallines, double horizontallines, bool reversed, bool ispixels, bool fromtrackpad, WheelPhase? phase, EventDirection direction);

	/// <summary>Asked to handle a key; true when it was consumed, which stops the later handlers.</summary>
	public delegate bool KeyPressHandler(KeyEvent ev);

	/// <summary>Told that a shortcut made by AddShortcut was chosen.</summary>
	public delegate void ShortcutHandler(object shortcut);

	/// <summary>Handed the chosen directory, or null when the chooser was cancelled.</summary>
	public delegate void DirectoryChooserDelegate(string path);
}
