/*
 * Describes a kind of application as a name plus a set of capability flags, and offers three
 * preset kinds: mobile, desktop and appliance. Equality, inequality and hashing all go by Name
 * alone, so two instances with the same name count as equal even when their flags differ. None of
 * the presets sets SharesZones, so it is false for all three.
 */
using Eldelin.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    [ByVal]
    public sealed class AppType
    {
        public string Name { get; set; }
        public bool IsSyncClient { get; set; } // Can a broker react to commands sent by a Sync service
        public bool SupportsSyncClients { get; set; } // Can a broker send sync commands from a local Sync service to a different device
        public bool SupportsRemoteControl { get; set; }
        public bool ControlsOthers { get; set; }
        public bool LibrarySupported { get; set; }
        public bool SharesZones { get; set; }
        public bool IsDiscoverable { get; set; }
        public bool DiscoversOthers { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public AppType()
        {
        }

        /// <summary>
        /// The casts to object force reference comparison, so this operator does not call itself.
        /// Two nulls count as equal. One null and one non-null are unequal. Otherwise only Name is
        /// compared; for example, Mobile == new AppType { Name = "Mobile" } is true.
        /// </summary>
        public static bool operator ==(AppType a, AppType b)
        {
            if ((object)a == (object)b) return true; // same reference
            if ((object)a == null || (object)b == null) return false;
            return a.Name == b.Name;
        }

        public static bool operator !=(AppType a, AppType b)
        {
            return !(a == b);
        }

        /// <summary>
        /// This calls Name.GetHashCode directly, so Name must be set before an instance is used as
        /// a dictionary key or placed in a hash set.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// Gives the same result as ==, so Equals and GetHashCode agree: equal names produce equal
        /// hashes. Two instances whose Name is null also count as equal here.
        /// </summary>
        public override bool Equals(object other)
        {
            AppType o = other as AppType;
            if (o == null)
            {
                return false;
            }
            return o.Name == Name;
        }

        /// <summary>
        /// Each preset is created by its object initializer. Any flag that is not listed keeps the
        /// default value false.
        /// </summary>
        public static AppType Mobile = new AppType() { Name = "Mobile", IsSyncClient = true, SupportsSyncClients = false, SupportsRemoteControl = false, ControlsOthers = true, LibrarySupported = true, IsDiscoverable = false, DiscoversOthers = true };
        public static AppType Desktop = new AppType() { Name = "Desktop", IsSyncClient = false, SupportsSyncClients = true, SupportsRemoteControl = true, ControlsOthers = true, LibrarySupported = true, IsDiscoverable = true, DiscoversOthers = true };
        public static AppType Appliance = new AppType() { Name = "Appliance", IsSyncClient = false, SupportsSyncClients = true, SupportsRemoteControl = true, ControlsOthers = false, LibrarySupported = true, IsDiscoverable = true, DiscoversOthers = false };
    }
}
