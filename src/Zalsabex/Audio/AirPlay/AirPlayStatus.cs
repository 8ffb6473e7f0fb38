namespace Zalsabex.Audio.AirPlay;

/// <summary>
/// Statuses of AirPlay pairing and sessions.
/// </summary>
public static class AirPlayStatus
{
    public static readonly Base.Status RefusesAirPlay1 = new("RefusesAirPlay1");
    public static readonly Base.Status RefusesBothProtocols = new("RefusesBothProtocols");

    public static readonly Base.Status NotAccepted = new("NotAccepted");
    public static readonly Base.Status AccessDenied = new("AccessDenied");
    public static readonly Base.Status ReceiverFailed = new("ReceiverFailed");
    public static readonly Base.Status ConnectionClosed = new("ConnectionClosed");
    public static readonly Base.Status NotConnected = new("NotConnected");
    public static readonly Base.Status SessionNotFound = new("SessionNotFound");

    // These statuses pass through; anything else a step returns becomes Unauthorized.
    internal static Base.Status PinSetupFailure(Base.Status step) =>
        step == AccessDenied || step == ReceiverFailed || step == Base.Status.NotFound ||
        step == Base.Status.NetworkError || step == Base.Status.NetworkTimeout ||
        step == ConnectionClosed || step == NotConnected ||
        step == Base.Status.InvalidRemoteData || step == Base.Status.Canceled
            ? step
            : Base.Status.Unauthorized;

    // A receiver failure on the proof is reported as a rejected code; every other step
    // reports its own status.
    internal static Base.Status OfPinProof(Base.Status step) =>
        step == ReceiverFailed ? Base.Status.Unauthorized : step;

    /// <summary>
    /// Only 403, 404 and 500 get their own statuses; every other RTSP code reads as Unauthorized.
    /// </summary>
    internal static Base.Status OfPairingReply(int rtspCode) => rtspCode switch
    {
        403 => AccessDenied,
        404 => Base.Status.NotFound,
        500 => ReceiverFailed,
        _ => Base.Status.Unauthorized,
    };
}
