/*
 * Declares callbacks for devices that are found, lost or rejected as invalid, and string constants
 * for UPnP service and device types given without a trailing version number.
 */
namespace Zalsabex.Audio.UPnP
{
  public delegate void DeviceFoundDelegate(RootDevice d);

  public delegate void DeviceLostDelegate(RootDevice d);

  public delegate void InvalidDeviceFoundDelegate(InvalidDeviceInfoException e);

  public static class ServiceTypes
  {
    public const string ConnectionManager = "urn:schemas-upnp-org:service:ConnectionManager";
    public const string AVTransport = "urn:schemas-upnp-org:service:AVTransport";
    public const string RenderingControl = "urn:schemas-upnp-org:service:RenderingControl";
    public const string ZoneGroupTopology = "urn:schemas-upnp-org:service:ZoneGroupTopology";
    /// <summary>
    /// These WAN entries omit the urn:schemas-upnp-org: prefix that the entries above carry.
    /// </summary>
    public const string WANIPConnection = "service:WANIPConnection";
    public const string WANIPv6FirewallControl = "service:WANIPv6FirewallControl";
  }

  public static class DeviceTypes
  {
    public const string MediaRenderer = "urn:schemas-upnp-org:device:MediaRenderer";
    public const string WANConnectionDevice = "device:WANConnectionDevice";
  }
}
