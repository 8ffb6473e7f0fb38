namespace Zalsabex.Broker.Api
{
  /// <summary>
  /// State of remote access configuration, one value per failure cause.
  /// </summary>
  public enum RemoteAccessStatus
  {
    Ready,    // remote access is configured and ready
    AutomaticConfigFailed, // we tried to configure automatically but it failed due to a bad NAT device
    ManualPortInUse,  // the entered port was valid but something else is already using it in the LAN (somewhere)
    MultipleNatDetected,  // you are connected to a home network that has more than one NAT device, which is not supported
    NotReady,     // remote access is not configured and not ready
    NoInternet,   // we are not on the Internet or our server is having problems
  }
}
