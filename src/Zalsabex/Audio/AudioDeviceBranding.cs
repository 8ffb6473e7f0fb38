/*
 * Holds a manufacturer key and model key pair that is compared by value, so equal pairs match as
 * dictionary or set keys.
 */
namespace Zalsabex.Audio
{
    public class AudioDeviceBranding
    {
        public string ManufacturerKey { get; set; }
        public string ModelKey { get; set; }

        public override bool Equals(object o)
        {
            AudioDeviceBranding a = o as AudioDeviceBranding;
            if (a == null)
            {
                return false;
            }

            return a.ManufacturerKey == this.ManufacturerKey && a.ModelKey == this.ModelKey;
        }

        public override int GetHashCode()
        {
            // Null keys hash as empty strings, so a null key and an empty key share a hash while
            // Equals still tells them apart.
            return (ManufacturerKey ?? "").GetHashCode() ^
                (ModelKey ?? "").GetHashCode();
        }
    }
}
