/*
 * Holds one autodetect record for an audio device, chained to further records through Next;
 * hashing, equality and ToString all cover every field and follow the chain recursively.
 */
using Zalsabex.Broker.Transport;
namespace Zalsabex.Broker.Audio;

public class DeviceAutodetectData
{
  public DeviceAutodetectType Type;
  public string Vendor;
  public string Model;
  public string DescriptiveName;
  public string UsbId;
  public string AsioDriverId;
  public DeviceAutodetectData Next;

  public override int GetHashCode()
  {
    // Fields are XOR-combined and null fields are skipped, so a null field adds nothing to the
    // hash, and swapping two fields' values gives the same hash.
    int hashCode = Type.GetHashCode();
    if (Vendor != null)
      hashCode ^= Vendor.GetHashCode();
    if (Model != null)
      hashCode ^= Model.GetHashCode();
    if (DescriptiveName != null)
      hashCode ^= DescriptiveName.GetHashCode();
    if (UsbId != null)
      hashCode ^= UsbId.GetHashCode();
    if (AsioDriverId != null)
      hashCode ^= AsioDriverId.GetHashCode();
    if (Next != null)
      hashCode ^= Next.GetHashCode();
    return hashCode;
  }

  public override bool Equals(object other)
  {
    if (other is not DeviceAutodetectData)
      return false;

    var data = (DeviceAutodetectData) other;
    // String != compares by value; static Equals returns true when both Next are null, false when
    // only one is, and otherwise recurses into this override.
    if (data.Type != Type || data.Vendor != Vendor || data.Model != Model || data.DescriptiveName != DescriptiveName ||
        data.UsbId != UsbId || data.AsioDriverId != AsioDriverId || !Equals(data.Next, Next))
      return false;

    return true;
  }

  public override string ToString()
  {
    var sb = new System.Text.StringBuilder();
    sb.Append("DeviceAutodetectData[");
    sb.Append($"Type={Type}");
    if (Vendor != null)
      sb.Append($" Vendor={Vendor}");
    if (Model != null)
      sb.Append($" Model={Model}");
    if (DescriptiveName != null)
      sb.Append($" DescriptiveName={DescriptiveName}");
    if (UsbId != null)
      sb.Append($" UsbId={UsbId}");
    if (AsioDriverId != null)
      sb.Append($" AsioDriverId={AsioDriverId}");
    // Next prints through its own ToString, so a chain nests one bracketed record inside another.
    if (Next != null)
      sb.Append($" Next={Next}");
    sb.Append(']');
    return sb.ToString();
  }
}
