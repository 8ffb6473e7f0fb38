namespace Eldelin.Broker.Remoting
{
  /// <summary>
  /// Reference is the automatic client-side proxy marshalling.  Value is either a custom value on a field, or explicitly semantically passing an object by-value.
  /// </summary>
  public enum RemotingStrategy
  {
    /// <summary>
    /// Zero makes this the value of an uninitialized field.
    /// </summary>
    Reference = 0, //the default
    Value = 1,
  }
}
