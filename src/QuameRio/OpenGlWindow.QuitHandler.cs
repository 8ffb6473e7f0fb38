/*
 * Stores the handler that Close asks, with false, whether quitting may go ahead.
 */
namespace QuameRio;

public partial class OpenGlWindow
{
    // --------------------------------------------------------
    // Handling QUIT command
    // --------------------------------------------------------
    public void SetIsOkToCloseHandler (WindowClosingHandler handler)
    {
        _evclosing = handler;
    }
}
