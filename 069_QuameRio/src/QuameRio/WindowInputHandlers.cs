namespace QuameRio
{
	/// <summary>Asked before the window closes; <c>isshutdown</c> is true when the OS is shutting down. True lets it close.</summary>
	public delegate bool WindowClosingHandler(bool isshutdown);

	/// <summary>Told the text of a native text input as it is typed.</summary>
	public delegate void WindowInputHandler(string text);

	/// <summary>Told the text of a native text input when editing ends, and how it ended.</summary>
	public delegate void SubmitWindowInputHandler(string text, InputSubmitType type);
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
