/*
 * Declares a back/forward gesture callback that takes a state and x/y offsets.
 */
namespace QuameRio;

public delegate void ForwardBackGestureHandler(ForwardBackGestureState state, float xoffset, float yoffset);

public enum ForwardBackGestureState
{
	PreviewBack = 0,
	Back = 1,
	PreviewForward = 2,
	Forward = 3,
	Cancel = 4,
}
