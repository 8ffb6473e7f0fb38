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
