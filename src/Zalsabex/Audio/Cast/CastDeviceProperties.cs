/*
 * Holds a device's model and friendly name, read from a string dictionary of properties, as an
 * immutable value compared by both strings.
 */
namespace Zalsabex.Audio.Cast
{
    public readonly struct CastDeviceProperties : System.IEquatable<CastDeviceProperties>
    {
        public string? Model { get; }

        public string? FriendlyName { get; }

        public CastDeviceProperties(string? model, string? friendlyName)
        {
            Model = model;
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// A null dictionary yields default with both properties null; an absent key leaves its out
        /// value null, so a dictionary holding only "md" gives a model and a null friendly name.
        /// </summary>
        public static CastDeviceProperties Parse(System.Collections.Generic.IReadOnlyDictionary<string, string>? props)
        {
            if (props == null)
                return default;
            props.TryGetValue("md", out string? model);
            props.TryGetValue("fn", out string? friendlyName);
            return new(model, friendlyName);
        }

        /// <summary>
        /// Uses the string == operator, so default and an instance built from two null strings are
        /// equal.
        /// </summary>
        public bool Equals(CastDeviceProperties other) =>
            Model == other.Model && FriendlyName == other.FriendlyName;

        public override bool Equals(object? obj) =>
            obj is CastDeviceProperties o && Equals(o);

        public override int GetHashCode() => System.HashCode.Combine(Model, FriendlyName);

        public static bool operator ==(CastDeviceProperties a, CastDeviceProperties b) => a.Equals(b);

        public static bool operator !=(CastDeviceProperties a, CastDeviceProperties b) => !a.Equals(b);
    }
}
