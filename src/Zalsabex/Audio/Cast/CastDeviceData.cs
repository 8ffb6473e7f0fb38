/*
 * Holds one Cast device's discovery record, copied from an mDNS discovery result, with the model
 * and friendly name parsed out of its properties by CastDeviceProperties.Parse. The derived reads,
 * equivalence checks and ParseProperties each take a private lock, so the properties can be parsed
 * again while other threads read display strings. IsEquivalentTo compares identity, address and
 * display fields but not ExpirationUtc or TTL. Those two stay publicly settable.
 */
using System;
using System.Collections.Concurrent;
using System.Net;

namespace Zalsabex.Audio.Cast {
  public class CastDeviceData {
    /// <summary>
    /// Suffix that DisplayName removes from the end of DeviceId.
    /// </summary>
    public const string CastServiceType = "_googlecast._tcp.local";

    /// <summary>
    /// The members below take this lock when they read or write several fields that must stay
    /// consistent with each other.
    /// </summary>
    private readonly object _lock = new object();

    public CastDeviceData(Zalsabex.Audio.Mdns.MdnsDiscoveryData mdata) {
      Name = mdata.Name;
      DeviceId = mdata.DeviceId;
      Address = mdata.Address;
      MdnsResponderAddress = mdata.ResponderAddress;
      Port = mdata.Port;
      ExpirationUtc = mdata.ExpirationUtc;
      TTL = mdata.TTL;
      CastDeviceProperties properties = CastDeviceProperties.Parse(mdata.Properties);
      Model = properties.Model;
      FriendlyName = properties.FriendlyName;
    }

    public string DisplayName {
      get {
        lock (_lock) {
          string displayName = DeviceId;
          // The match is ordinal, so "abc._googlecast._tcp.local" becomes "abc". An ID without the
          // suffix is returned unchanged.
          if (displayName.EndsWith("." + CastServiceType, StringComparison.Ordinal)) {
            displayName = displayName.Substring(0, displayName.Length - ("." + CastServiceType).Length);
          }
          return displayName;
        }
      }
    }

    public string Name { get; private set; }

    public string DeviceId { get; internal set; }

    public IPAddress Address { get; private set; }

    public IPAddress MdnsResponderAddress { get; private set; }

    public int Port { get; private set; }

    /// <summary>
    /// Builds a new endpoint on every read from the current Address and Port.
    /// </summary>
    public IPEndPoint EndPoint {
      get { return new IPEndPoint(Address, Port); }
    }

    public string Model { get; private set; }

    public string FriendlyName { get; private set; }

    public DateTime ExpirationUtc { get; set; }

    public int TTL { get; set; }

    public bool IsEquivalentTo(CastDeviceData other) {
      // This takes only this instance's lock. The other device's fields are read without holding
      // its lock.
      lock (_lock) {
        return Name == other.Name
            && DeviceId == other.DeviceId
            && Address.Equals(other.Address)
            && MdnsResponderAddress.Equals(other.MdnsResponderAddress)
            && Port == other.Port
            && EndPoint.Equals(other.EndPoint)
            && Model == other.Model
            && FriendlyName == other.FriendlyName;
      }
    }

    public CastDeviceProperties DisplayFields {
      get {
        lock (_lock) {
          return new CastDeviceProperties(Model, FriendlyName);
        }
      }
    }

    /// <summary>
    /// Replaces Model and FriendlyName from a new property map. If parsing throws, it logs a
    /// warning, returns false and keeps the previous values.
    /// </summary>
    public bool ParseProperties(ConcurrentDictionary<string, string> props) {
      lock (_lock) {
        try {
          CastDeviceProperties properties = CastDeviceProperties.Parse(props);
          Model = properties.Model;
          FriendlyName = properties.FriendlyName;
          return true;
        } catch (Exception ex) {
          Base.Log.WriteWarning("[cast/discovery] unexpected parse error in device data for {0}: {1}", new object[] { DeviceId, ex });
        }
        return false;
      }
    }

    public string ShortDisplayString {
      get {
        lock (_lock) {
          return string.Format("{0} ({1})", DisplayName, EndPoint);
        }
      }
    }

    public override string ToString() {
      lock (_lock) {
        return $"Device[Name={Name}, DeviceId={DeviceId}, Address={Address}, Port={Port}, Model={Model}, FriendlyName={FriendlyName}]";
      }
    }
  }
}
