/*
 * Declares the callback signatures for transport state updates and load status, plus the transport
 * state strings an AVTransport service reports, such as PLAYING or PAUSED_PLAYBACK.
 */
namespace Zalsabex.Audio.UPnP
{

  public delegate void AVTransportInstanceStateUpdatedDelegate();
  public delegate void AVTransportLoadStatusDelegate(bool loaded);

  public static class AVTransportValue
  {
    public const string Stopped = "STOPPED";
    public const string Playing = "PLAYING";
    public const string Transitioning = "TRANSITIONING";
    public const string PausedPlayback = "PAUSED_PLAYBACK";
    public const string ErrorOccurred = "ERROR_OCCURRED";
    public const string NotImplemented = "NOT_IMPLEMENTED";
  }
}
