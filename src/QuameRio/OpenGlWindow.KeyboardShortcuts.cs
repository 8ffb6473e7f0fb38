/*
 * Holds the veto handler that Close consults before the process exits.
 */
namespace QuameRio;

public partial class OpenGlWindow
{
    private WindowClosingHandler _evclosing = null;
}
